/*
 * Builds an About screen in code that shows printer details through the shared printer status view
 * model, the app version, and open-source packages grouped by author. The constructor lays out the
 * views first. Only then does it fill AppVersion and OpenSourceMasterList, raising change
 * notifications so the bindings it already made pick up the values. The package list comes from an
 * embedded JSON resource. It is shown through a bindable layout whose per-author item nests a
 * package template inside an author template, and tapping a package row runs that package's
 * command with its Url.
 */
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Converters;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.Dependencies;
using CheetahPrintUtility.Resources.Strings;
using CheetahPrintUtility.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using PE.Logging;
using System.Text.Json;

namespace CheetahPrintUtility;

public partial class AboutPage : BaseContentPage
{
    /// <summary>
    /// Layout is built in code by the local InitializeComponent, so the title must be set after it,
    /// since that method binds TitleProperty.
    /// </summary>
    public AboutPage()
    {
        Logger.LogMessage(LoggerSeverities.Info, Localization.AboutPageLaunched, GetType());
        InitializeComponent();

        // Translate returns a plain string read once, so unlike the TranslateExtension bindings
        // this title does not follow a later culture change.
        Title = "AboutTitle".Translate();
        GetAppInfo();
        GetOpenSourceLicenseAcknowledgements();
    }

    /// <summary>
    /// Read through the locator on every access; the printer rows bind to paths that start with
    /// this property name.
    /// </summary>
    public PrinterStatusViewModel PrinterStatusViewModel => App.VmLocator.PrinterStatusViewModel;

    public string AppVersion { get; private set; }

    public List<OpenSourceAuthorList> OpenSourceMasterList { get; private set; }

    private void GetAppInfo()
    {
        AppVersion = AppInfo.Current.VersionString;
        // Needed because the label bound to AppVersion was created before the value was set.
        OnPropertyChanged(nameof(AppVersion));
    }

    /// <summary>
    /// Reads the open-source packages the app ships with, grouped by author.
    /// </summary>
    private void GetOpenSourceLicenseAcknowledgements()
    {
        // The name must match the embedded resource's manifest name exactly; a missing resource
        // gives a null stream, which Deserialize rejects with an exception.
        using var stream = typeof(AboutPage).Assembly.GetManifestResourceStream("OpenSourceLicenses.json");
        // Default options match JSON property names to AuthorName, PackageList, Name, Version and
        // Url case-sensitively; a name with no match leaves that property null.
        OpenSourceMasterList = JsonSerializer.Deserialize<List<OpenSourceAuthorList>>(stream);
        OnPropertyChanged(nameof(OpenSourceMasterList));
    }

    /// <summary>
    /// Each call makes a new package template and a new author template and runs the author factory
    /// once, so every author item gets its own view tree.
    /// </summary>
    private object LoadDataTemplate() => CreateAuthorTemplate(CreatePackageTemplate()).CreateContent();

    /// <summary>
    /// Builds the template for one open source author: the author's name in bold,
    /// followed by the packages used from that author.
    /// </summary>
    private static DataTemplate CreateAuthorTemplate(DataTemplate packageTemplate)
    {
        // The factory runs once per author item, so every author gets fresh views; a view can have
        // only one parent, so views can't be shared between items.
        return new DataTemplate(() =>
        {
            var authorLayout = new StackLayout();

            var authorLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16d
            };
            authorLabel.SetBinding(Label.TextProperty, nameof(OpenSourceAuthorList.AuthorName));
            authorLabel.Padding = new Thickness(5d);
            authorLayout.Children.Add(authorLabel);

            var packagesLayout = new StackLayout();
            // The binding resolves against the author item inherited as BindingContext; an empty
            // or null PackageList leaves just the bold name.
            packagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(OpenSourceAuthorList.PackageList));
            BindableLayout.SetItemTemplate(packagesLayout, packageTemplate);
            authorLayout.Children.Add(packagesLayout);

            return authorLayout;
        });
    }

    /// <summary>
    /// Item template for a listed package: name, version and a hint to tap for the licence.
    /// </summary>
    private DataTemplate CreatePackageTemplate()
    {
        // The factory runs once per displayed item, so every row gets its own layout, gesture
        // recognizer and labels; sharing one instance across rows would not work.
        return new DataTemplate(() =>
        {
            var layout = new VerticalStackLayout
            {
                Padding = new Thickness(5),
                BackgroundColor = Colors.White
            };

            var tap = new TapGestureRecognizer();
            // OneTime: the command is read once when the row binds and is not tracked afterwards.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PackageTapped", BindingMode.OneTime));
            // Each row passes its own package Url, which the package's command then opens.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Url"));
            layout.GestureRecognizers.Add(tap);

            var nameLabel = new Label { FontSize = 16 };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            layout.Children.Add(nameLabel);

            var versionLabel = new Label { FontSize = 12 };
            versionLabel.SetBinding(Label.TextProperty, new Binding("Version"));
            layout.Children.Add(versionLabel);

            var licenseLabel = new Label();
            object appBarColor = null;
            // The page's own resources are checked first; the application-wide "AppBarColor" is
            // used only when the page has none. If neither has it, the label keeps its default
            // colour.
            if (Resources.TryGetValue("AppBarColor", out appBarColor)
                || (Application.Current?.Resources.TryGetValue("AppBarColor", out appBarColor) ?? false))
            {
                licenseLabel.SetValue(Label.TextColorProperty, appBarColor);
            }
            licenseLabel.FontSize = 12;
            // With no service provider the extension still returns a binding to the localization
            // manager's indexer for this key.
            object licenseText = ((IMarkupExtension)new TranslateExtension { Text = "TapForLicense" }).ProvideValue(null);
            // The translate extension may return a binding rather than a fixed string, so it is
            // attached as a binding to keep the hint in step with the language.
            if (licenseText is BindingBase licenseBinding)
                licenseLabel.SetBinding(Label.TextProperty, licenseBinding);
            else
                licenseLabel.SetValue(Label.TextProperty, licenseText);
            layout.Children.Add(licenseLabel);

            return layout;
        });
    }

    protected override async void OnDisappearing()
    {
        // Only the base behaviour runs; the page has nothing of its own to release here.
        base.OnDisappearing();
    }

    /// <summary>
    /// Rows in printerGrid with fixed height 20 are spacers; WiFi rows hide when no wireless
    /// adapter is found.
    /// </summary>
    private void InitializeComponent()
    {
        const string wirelessAdapterFoundPath = "PrinterStatusViewModel.WirelessAdapterFound";

        static object TranslatedText(string key) =>
            ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        static Grid CreateSectionHeader(string key, int row)
        {
            var header = new Grid
            {
                Padding = new Thickness(5, 5, 5, 10),
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)),
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(15)),
                    new ColumnDefinition(new GridLength(20, GridUnitType.Star)))
            };
            Grid.SetRow(header, row);

            var bar = new Image
            {
                Source = ImageSource.FromFile("bar.png"),
                WidthRequest = 15,
                HeightRequest = 40
            };
            Grid.SetColumn(bar, 0);
            Grid.SetRow(bar, 0);
            header.Children.Add(bar);

            var title = new Label
            {
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            title.SetValue(Label.TextProperty, TranslatedText(key));
            Grid.SetColumn(title, 1);
            Grid.SetRow(title, 0);
            header.Children.Add(title);

            return header;
        }

        static Label CreateCaption(string key, int row, bool bold = true)
        {
            var caption = new Label();
            if (bold)
            {
                caption.FontAttributes = FontAttributes.Bold;
            }
            caption.SetValue(Label.TextProperty, TranslatedText(key));
            Grid.SetRow(caption, row);
            Grid.SetColumn(caption, 0);
            return caption;
        }

        static Label CreateValue(string path, string automationId, int row)
        {
            var value = new Label { AutomationId = automationId };
            value.SetBinding(Label.TextProperty, new Binding(path));
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            return value;
        }

        Resources = new ResourceDictionary
        {
            { "PrinterStatusToImageConverter", new PrinterStatusToImageConverter() }
        };
        SetBinding(TitleProperty, new Binding("Title"));
        ShowPrinterDiscovery = true;

        var pageGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto))
        };

        var contentGrid = new Grid
        {
            Padding = new Thickness(10, 20),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto))
        };
        Grid.SetRow(contentGrid, 0);

        contentGrid.Children.Add(CreateSectionHeader("Printer_Information", 0));

        var printerGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(20)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(20)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(20)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(20)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(160)),
                new ColumnDefinition(new GridLength(20, GridUnitType.Star))),
            Margin = new Thickness(20, 0),
            ColumnSpacing = 5
        };
        Grid.SetRow(printerGrid, 1);

        printerGrid.Children.Add(CreateCaption("Printer_Model", 0));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.PrinterModel", "PrinterModelValue", 0));

        printerGrid.Children.Add(CreateCaption("About_Serial_Number", 2));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.PrinterSerialNumber", "PrinterSerialNumberValue", 2));

        printerGrid.Children.Add(CreateCaption("Ethernet_Mac", 4));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.EthernetMacAddress", "PrinterEthernetMacAddressValue", 4));

        var wifiMacCaption = CreateCaption("Wifi_Mac", 5);
        wifiMacCaption.SetBinding(IsVisibleProperty, new Binding(wirelessAdapterFoundPath));
        printerGrid.Children.Add(wifiMacCaption);
        var wifiMacValue = CreateValue("PrinterStatusViewModel.WifiMacAddress", "PrinterWiFiMaxAddressValue", 5);
        wifiMacValue.SetBinding(IsVisibleProperty, new Binding(wirelessAdapterFoundPath));
        printerGrid.Children.Add(wifiMacValue);

        printerGrid.Children.Add(CreateCaption("Bluetooth_Mac", 6));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.BleMacAddress", "PrinterBleMacAddressValue", 6));

        printerGrid.Children.Add(CreateCaption("Firmware", 8));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.FirmwareVersion", "PrinterFirmwareVersionValue", 8));

        printerGrid.Children.Add(CreateCaption("PrinterStatusPage_YBFile", 9));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.LabelLibraryFileVersion", "LabelLibraryVersionValue", 9));

        printerGrid.Children.Add(CreateCaption("Bluetooth_Firmware", 10));
        printerGrid.Children.Add(CreateValue("PrinterStatusViewModel.BluetoothVersionNumber", "BluetoothFirmwareVersionValue", 10));

        var wifiFirmwareCaption = CreateCaption("Wifi_Firmware", 11);
        wifiFirmwareCaption.SetBinding(IsVisibleProperty, new Binding(wirelessAdapterFoundPath));
        printerGrid.Children.Add(wifiFirmwareCaption);
        var wifiFirmwareValue = CreateValue("PrinterStatusViewModel.WiFiVersion", "WifiFirmwareVersionValue", 11);
        wifiFirmwareValue.SetBinding(IsVisibleProperty, new Binding(wirelessAdapterFoundPath));
        printerGrid.Children.Add(wifiFirmwareValue);

        contentGrid.Children.Add(printerGrid);

        contentGrid.Children.Add(CreateSectionHeader("Application_Information", 2));

        var applicationGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(170)),
                new ColumnDefinition(GridLength.Star)),
            Margin = new Thickness(20, 0)
        };
        Grid.SetRow(applicationGrid, 3);

        applicationGrid.Children.Add(CreateCaption("AppName", 0));
        applicationGrid.Children.Add(CreateValue("AppVersion", "SoftwareVersionValue", 0));

        var copyRightLabel = CreateCaption("CopyRightInfo", 1, bold: false);
        Grid.SetColumnSpan(copyRightLabel, 2);
        applicationGrid.Children.Add(copyRightLabel);

        var rightsReservedLabel = CreateCaption("AllRightsReserved", 2, bold: false);
        Grid.SetColumnSpan(rightsReservedLabel, 2);
        applicationGrid.Children.Add(rightsReservedLabel);

        contentGrid.Children.Add(applicationGrid);

        contentGrid.Children.Add(CreateSectionHeader("Open_Source_Partners", 4));

        var openSourceList = new StackLayout
        {
            Margin = new Thickness(20, 0)
        };
        Grid.SetRow(openSourceList, 5);
        openSourceList.SetValue(VisualElement.BackgroundColorProperty, Application.Current.Resources["AppBackgroundColor"]);
        openSourceList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("OpenSourceMasterList"));
        BindableLayout.SetEmptyView(openSourceList, new Label { Text = "No Open Sources Found" });
        BindableLayout.SetItemTemplate(openSourceList, new DataTemplate(LoadDataTemplate));
        contentGrid.Children.Add(openSourceList);

        var scrollView = new ScrollView { Content = contentGrid };
        pageGrid.Children.Add(scrollView);

        Content = pageGrid;
    }
}
