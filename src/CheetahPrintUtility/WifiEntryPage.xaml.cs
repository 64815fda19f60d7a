using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Controls;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;
using Microsoft.Maui.Controls.Xaml;
#if __WINDOWS__
using Microsoft.UI.Text;
#endif

namespace CheetahPrintUtility;

public partial class WifiEntryPage : BaseContentPage
{
	private PickerWithBorder NetworkPicker;
	private PickerWithBorder SecurityPicker;
	private PickerWithBorder AuthenticationPicker;
	private PickerWithBorder ServerCertificatePicker;
	private PickerWithBorder ClientCertificatePicker;
	private PickerWithBorder ClientKeyPicker;
	private PickerWithBorder BandPicker;

	public WifiEntryPage()
	{
		InitializeComponent();
		Title = Constants.AddWifi;
        ShowLock = true;
		ShowPrinterDiscovery = true;
	}

	private void InitializeComponent()
	{
		SetBinding(TitleProperty, "Title");
		ShowLock = true;
		ShowPrinterDiscovery = true;

		var rootGrid = new Grid
		{
			Padding = new Thickness(0),
			RowSpacing = 0,
			VerticalOptions = LayoutOptions.FillAndExpand,
			RowDefinitions = new RowDefinitionCollection(
				new RowDefinition(new GridLength(40)),
				new RowDefinition(GridLength.Star),
				new RowDefinition(new GridLength(140)))
		};

		// Header with the wireless on/off switch
		var headerGrid = CreateSectionHeaderGrid("Wi-Fi_enabled");
		Grid.SetRow(headerGrid, 0);

		var enableSwitch = new Switch
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.EndAndExpand,
			AutomationId = "WiFiEnabledSwitch"
		};
		Grid.SetColumn(enableSwitch, 2);
		Grid.SetRow(enableSwitch, 0);
		enableSwitch.SetBinding(Switch.IsToggledProperty, "WifiConnectionViewModelInstance.EnableWirelessNetwork");
		enableSwitch.Toggled += EnableWirelessNetwork_Toggled;
		enableSwitch.SetBinding(IsEnabledProperty, "CanApply");
		headerGrid.Children.Add(enableSwitch);
		rootGrid.Children.Add(headerGrid);

		// Scrollable settings
		var scrollView = new ScrollView();
		Grid.SetRow(scrollView, 1);
		scrollView.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.EnableWirelessNetwork");

		var contentLayout = new VerticalStackLayout
		{
			Padding = new Thickness(10, 20),
			Spacing = 5
		};

		var connectedGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(200)))
		};
		var connectedLabel = CreateHeaderLabel("Connected_Network");
		Grid.SetColumn(connectedLabel, 0);
		connectedGrid.Children.Add(connectedLabel);

		var ssidBandLabel = new Label
		{
			FontSize = 18,
			FontAttributes = FontAttributes.Bold,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.End
		};
		Grid.SetColumn(ssidBandLabel, 1);
		ssidBandLabel.SetBinding(Label.TextProperty, "SSIDBand");
		if (Application.Current != null && Application.Current.Resources.TryGetValue("Primary", out var primaryColor))
			ssidBandLabel.SetValue(Label.TextColorProperty, primaryColor);
		connectedGrid.Children.Add(ssidBandLabel);
		contentLayout.Children.Add(connectedGrid);

		var currentNetworkLabel = new Label
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Start
		};
		currentNetworkLabel.SetBinding(Label.TextProperty, "CurrentNetwork");
		contentLayout.Children.Add(currentNetworkLabel);

		var disconnectButton = new Button
		{
			HeightRequest = 50,
			WidthRequest = 250,
			HorizontalOptions = LayoutOptions.Start,
			Padding = new Thickness(0),
			Margin = new Thickness(0, 5),
			AutomationId = "DisconnectButton"
		};
		SetTranslatedValue(disconnectButton, Button.TextProperty, "Disconnect");
		disconnectButton.SetBinding(Button.CommandProperty, new Binding("DisconnectCommand", BindingMode.OneTime));
		disconnectButton.SetBinding(IsEnabledProperty, "CanDisconnect");
		contentLayout.Children.Add(disconnectButton);

		contentLayout.Children.Add(CreateHeaderLabel("Available_Networks"));

		NetworkPicker = CreatePicker("SelectedNetwork", "NetworkList", "NetworkSelectedIndexChangedCommand", "WifiNetwork");
		contentLayout.Children.Add(NetworkPicker);

		// Hidden network
		var hiddenNetworkLayout = new VerticalStackLayout();
		hiddenNetworkLayout.SetBinding(IsVisibleProperty, "HiddenNetwork");
		hiddenNetworkLayout.Children.Add(CreateHeaderLabel("SSID"));

		var ssidEntry = new EntryWithBorder { AutomationId = "HiddenNetworkSSID" };
		ssidEntry.SetBinding(EntryWithBorder.EntryTextProperty, "WifiConnectionViewModelInstance.HiddenNetworkSsid");
		ssidEntry.SetBinding(EntryWithBorder.EntryTextChangedProperty, "SsidTextChangedCommand");
		hiddenNetworkLayout.Children.Add(ssidEntry);

		hiddenNetworkLayout.Children.Add(CreateHeaderLabel("Security"));
		SecurityPicker = CreatePicker("SecurityIndex", "SecurityList", "SecurityIndexChangedCommand", "WifiSecurity");
		hiddenNetworkLayout.Children.Add(SecurityPicker);
		contentLayout.Children.Add(hiddenNetworkLayout);

		// Enterprise authentication
		var authenticationLayout = new VerticalStackLayout();
		authenticationLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.IsEnterpriseNetwork");
		authenticationLayout.Children.Add(CreateHeaderLabel("Authentication"));
		AuthenticationPicker = CreatePicker("AuthenticationIndex", "AuthenticationList", "AuthenticationIndexChangedCommand", "WifiAuthentication");
		authenticationLayout.Children.Add(AuthenticationPicker);
		contentLayout.Children.Add(authenticationLayout);

		// User name
		var userNameLayout = new VerticalStackLayout();
		userNameLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.HasUserName");
		var userNameLabel = new Label
		{
			FontAttributes = FontAttributes.Bold,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Start
		};
		userNameLabel.SetBinding(Label.TextProperty, "UserNameText");
		userNameLayout.Children.Add(userNameLabel);

		var userNameEntry = new EntryWithBorder { AutomationId = "UserName" };
		userNameEntry.SetBinding(EntryWithBorder.EntryTextProperty, "WifiConnectionViewModelInstance.EAPUserName");
		userNameLayout.Children.Add(userNameEntry);
		contentLayout.Children.Add(userNameLayout);

		// Password
		var passwordLayout = new VerticalStackLayout();
		passwordLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.HasPassword");
		passwordLayout.Children.Add(CreatePaddedHeaderLabel("Password"));

		var passwordEntry = new EntryWithBorder { AutomationId = "Password" };
		passwordEntry.SetBinding(EntryWithBorder.EntryTextProperty, "Password");
		passwordEntry.SetValue(EntryWithBorder.EntryIsPasswordProperty, true);
		passwordLayout.Children.Add(passwordEntry);
		contentLayout.Children.Add(passwordLayout);

		// Certificates
		var serverCertificateLayout = new VerticalStackLayout();
		serverCertificateLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.IsTls");
		serverCertificateLayout.Children.Add(CreatePaddedHeaderLabel("Certificate_Authority"));
		ServerCertificatePicker = CreatePicker("ServerCertificateIndex", "CertificateList", "ServerCertificateIndexChangedCommand", "ServerCertificate");
		serverCertificateLayout.Children.Add(ServerCertificatePicker);
		contentLayout.Children.Add(serverCertificateLayout);

		var clientCertificateLayout = new VerticalStackLayout();
		clientCertificateLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.IsTls");
		clientCertificateLayout.Children.Add(CreatePaddedHeaderLabel("Client_Certificate"));
		ClientCertificatePicker = CreatePicker("ClientCertificateIndex", "CertificateList", "ClientCertificateIndexChangedCommand", "ClientCertificate");
		clientCertificateLayout.Children.Add(ClientCertificatePicker);
		contentLayout.Children.Add(clientCertificateLayout);

		var clientKeyLayout = new VerticalStackLayout();
		clientKeyLayout.SetBinding(IsVisibleProperty, "WifiConnectionViewModelInstance.IsTls");
		clientKeyLayout.Children.Add(CreatePaddedHeaderLabel("Client_Key"));
		ClientKeyPicker = CreatePicker("ClientKeyIndex", "CertificateList", "ClientKeyIndexChangedCommand", "ClientKey");
		clientKeyLayout.Children.Add(ClientKeyPicker);
		contentLayout.Children.Add(clientKeyLayout);

		// Band
		var bandHeaderGrid = CreateSectionHeaderGrid("wifiBand");
		Grid.SetRow(bandHeaderGrid, 0);
		contentLayout.Children.Add(bandHeaderGrid);

		BandPicker = CreatePicker("BandIndex", "BandList", "BandIndexChangedCommand", "WifiBand");
		contentLayout.Children.Add(BandPicker);

		scrollView.Content = contentLayout;
		rootGrid.Children.Add(scrollView);

		// Footer buttons
		var footerLayout = new StackLayout
		{
			Spacing = 10,
			Padding = new Thickness(20),
			VerticalOptions = LayoutOptions.End,
			BackgroundColor = Colors.LightGray
		};
		Grid.SetRow(footerLayout, 2);

		var uploadButton = new Button
		{
			HorizontalOptions = LayoutOptions.Fill,
			AutomationId = "UploadCertificateButton"
		};
		SetTranslatedValue(uploadButton, Button.TextProperty, "Upload_Certificate");
		uploadButton.SetBinding(Button.CommandProperty, new Binding("UploadCommand", BindingMode.OneTime));
		uploadButton.SetBinding(IsEnabledProperty, "CanApply");
		footerLayout.Children.Add(uploadButton);

		var connectButton = new Button
		{
			HorizontalOptions = LayoutOptions.Fill,
			AutomationId = "ConnectButton"
		};
		SetTranslatedValue(connectButton, Button.TextProperty, "Connect");
		connectButton.SetBinding(Button.CommandProperty, new Binding("ConnectCommand", BindingMode.OneTime));
		connectButton.SetBinding(IsEnabledProperty, "CanConnect");
		footerLayout.Children.Add(connectButton);

		rootGrid.Children.Add(footerLayout);

		Content = rootGrid;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		_ = ((WifiEntryPageViewModel)BindingContext).LoadAsync();
	}

	private async void EnableWirelessNetwork_Toggled(object sender, ToggledEventArgs e)
		=> await ((WifiEntryPageViewModel)BindingContext).EnableWirelessNetworkAsync(e.Value);

	private static Grid CreateSectionHeaderGrid(string titleKey)
	{
		var grid = new Grid
		{
			Padding = new Thickness(5, 5, 5, 10),
			RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)),
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(new GridLength(15)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(40)))
		};

		var barImage = new Image
		{
			Source = ImageSource.FromFile("bar.png"),
			WidthRequest = 15,
			HeightRequest = 40
		};
		Grid.SetColumn(barImage, 0);
		Grid.SetRow(barImage, 0);
		grid.Children.Add(barImage);

		var titleLabel = CreateHeaderLabel(titleKey);
		Grid.SetColumn(titleLabel, 1);
		Grid.SetRow(titleLabel, 0);
		grid.Children.Add(titleLabel);

		return grid;
	}

	private static Label CreateHeaderLabel(string textKey)
	{
		var label = new Label
		{
			FontAttributes = FontAttributes.Bold,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Start
		};
		SetTranslatedValue(label, Label.TextProperty, textKey);
		return label;
	}

	private static Label CreatePaddedHeaderLabel(string textKey)
	{
		var label = CreateHeaderLabel(textKey);
		label.Padding = new Thickness(0, 5, 0, 0);
		return label;
	}

	private static PickerWithBorder CreatePicker(string selectedIndexPath, string itemSourcePath, string indexChangedCommandPath, string automationId)
	{
		var picker = new PickerWithBorder
		{
			HorizontalOptions = LayoutOptions.Start,
			AutomationId = automationId
		};
		picker.SetBinding(PickerWithBorder.PickerSelectedIndexProperty, selectedIndexPath);
		picker.SetValue(PickerWithBorder.BorderPaddingProperty, new Thickness(0));
		picker.SetBinding(PickerWithBorder.PickerItemSourceProperty, itemSourcePath);
		picker.SetBinding(PickerWithBorder.PickerSelectedIndexChangedCommandProperty, indexChangedCommandPath);
		return picker;
	}

	private static void SetTranslatedValue(BindableObject target, BindableProperty property, string textKey)
	{
		var value = ((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null);
		if (value is BindingBase binding)
			target.SetBinding(property, binding);
		else
			target.SetValue(property, value);
	}
}
