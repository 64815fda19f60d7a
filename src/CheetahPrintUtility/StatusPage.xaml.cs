using OblaTro.Models;
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Controls;
using CheetahPrintUtility.Converters;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.Helpers;
using CheetahPrintUtility.Data;
using CheetahPrintUtility.ViewModels;
using System.ComponentModel;
using Microsoft.Maui.Controls.Xaml;
using PE.PrinterServices;
using Application = Microsoft.Maui.Controls.Application;

namespace CheetahPrintUtility;

public partial class StatusPage : BaseContentPage
{
    private StatusPageViewModel _viewModel;

    private bool _ignoreFilterPickerEvents;

    private bool _IsPairedPrinter;
    private ProgressBar SpaceProgressBar;
    private PickerWithBorder FilterPicker;
    private DatePicker dpStart;
    private DatePicker dpEnd;

    /// <summary>
    /// The printer log section, shown for a printer reached by its IP address.
    /// </summary>
    private Grid ErrorMessages;

    public StatusPage()
    {
        InitializeComponent();

        _viewModel = BindingContext as StatusPageViewModel;

        _IsPairedPrinter = _viewModel.ActivePrinter != null && _viewModel.ActivePrinter.directConnect;
        ShowPrinterDiscovery = !_IsPairedPrinter;

#if IOS
        SpaceProgressBar.WidthRequest = 40;
#endif

        //adjust for notchless screens
        if (DeviceDisplay.MainDisplayInfo.Density >= 3.5 &&
           DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density > 400)
        {
            SpaceProgressBar.WidthRequest = 175;
            SpaceProgressBar.HeightRequest = 15;
            SpaceProgressBar.VerticalOptions = LayoutOptions.Start;
            SpaceProgressBar.Margin = new Thickness(10, 0);
        }

        LoadComponents();

        if (_viewModel.ActivePrinter == null)
        {
            InitializeDefaults();
        }
    }

    private void InitializeComponent()
    {
        var printerStatusToImageConverter = new PrinterStatusToImageConverter();
        var inverseBoolConverter = new InverseBoolConverter();

        Resources = new ResourceDictionary();
        Resources.Add("PrinterStatusToImageConverter", printerStatusToImageConverter);
        Resources.Add("InverseBoolConverter", inverseBoolConverter);

        SetBinding(TitleProperty, new Binding("Title"));
        ShowPrinterDiscovery = true;

        var mainGrid = new Grid
        {
            Padding = new Thickness(0),
            RowSpacing = 20,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto))
        };

        var scrollView = new ScrollView();

        var contentGrid = new Grid
        {
            Padding = new Thickness(10, 20),
            RowSpacing = 5,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(30)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        // printer status card
        var statusBorder = new Border
        {
            Padding = new Thickness(0),
            Shadow = new Shadow
            {
                Brush = Brush.Black,
                Radius = 5,
                Opacity = 0.4f,
                Offset = new Point(3, 3)
            }
        };

        var statusStack = new VerticalStackLayout
        {
            Spacing = 10,
            BackgroundColor = Colors.White
        };

        var statusTitleLabel = new Label();
        SetTranslatedValue(statusTitleLabel, Label.TextProperty, "Printer_Status");
        statusStack.Add(statusTitleLabel);

        var statusGrid = new Grid
        {
            Padding = new Thickness(5, 5, 5, 0),
            ColumnSpacing = 5,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(24)),
                new ColumnDefinition(new GridLength(20, GridUnitType.Star)))
        };

        var statusImage = new Image();
        statusImage.SetBinding(Image.SourceProperty, new Binding("PrinterStatusViewModel.PrinterStatusDetails.CurrentStatus", converter: printerStatusToImageConverter));
        statusGrid.Add(statusImage, 0, 0);

        var messageTitleLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            AutomationId = "PrinterStatusMsgTitle"
        };
        messageTitleLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.PrinterStatusDetails.MessageTitle"));
        statusGrid.Add(messageTitleLabel, 1, 0);

        var messageLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            AutomationId = "PrinterStatusMsg"
        };
        messageLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.PrinterStatusDetails.Message"));
        statusGrid.Add(messageLabel, 1, 1);

        var remedyLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            AutomationId = "PrinterStatusRemedyMsg"
        };
        remedyLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.PrinterStatusDetails.RemedyExplanationMessage"));
        statusGrid.Add(remedyLabel, 1, 2);

        var dismissButton = new Button
        {
            WidthRequest = 150,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(10)
        };
        SetTranslatedValue(dismissButton, Button.TextProperty, "OK");
        dismissButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrinterStatusViewModel.PrinterStatusDetails.OkButtonActive"));
        dismissButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("PrinterStatusViewModel.LoadingLogs", converter: inverseBoolConverter));
        dismissButton.SetBinding(Button.CommandProperty, new Binding("DismissMessageCommand", BindingMode.OneTime));
        statusGrid.Add(dismissButton, 1, 3);

        statusStack.Add(statusGrid);
        statusBorder.Content = statusStack;
        contentGrid.Add(statusBorder, 0, 0);

        // carrier
        var carrierGrid = new Grid
        {
            Padding = new Thickness(5, 5, 5, 10),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(15)),
                new ColumnDefinition(new GridLength(80)),
                new ColumnDefinition(new GridLength(20, GridUnitType.Star)))
        };

        var carrierBarImage = new Image
        {
            Source = ImageSource.FromFile("bar.png"),
            WidthRequest = 15,
            HeightRequest = 40
        };
        carrierGrid.Add(carrierBarImage, 0, 0);

        var carrierLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontAttributes = FontAttributes.Bold
        };
        SetTranslatedValue(carrierLabel, Label.TextProperty, "Carrier");
        carrierGrid.Add(carrierLabel, 1, 0);

        var supplyInvalidLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            TextColor = Colors.Blue
        };
        supplyInvalidLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.SupplyInValidText"));
        carrierGrid.Add(supplyInvalidLabel, 2, 0);

        contentGrid.Add(carrierGrid, 0, 1);

        // supply remaining
        var progressBorder = new Border
        {
            Margin = new Thickness(20, 0, 0, 0)
        };

        SpaceProgressBar = new ProgressBar
        {
            ScaleY = 6
        };
        SpaceProgressBar.SetValue(ProgressBar.ProgressColorProperty, GetStaticResource("PrintersViewColor"));
        SpaceProgressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("PrinterStatusViewModel.SupplyRemaining"));
        progressBorder.Content = SpaceProgressBar;
        contentGrid.Add(progressBorder, 0, 2);

        var supplyRemainingLabel = new Label
        {
            Margin = new Thickness(20, 0),
            AutomationId = "SupplyRemainingValue"
        };
        supplyRemainingLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.SupplyRemainingText"));
        contentGrid.Add(supplyRemainingLabel, 0, 3);

        // media details
        var mediaGrid = new Grid
        {
            Margin = new Thickness(20, 0),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(120)),
                new ColumnDefinition(new GridLength(20, GridUnitType.Star)))
        };

        var mediaTypeLabel = new Label
        {
            FontAttributes = FontAttributes.Bold
        };
        SetTranslatedValue(mediaTypeLabel, Label.TextProperty, "Media_Type");
        mediaGrid.Add(mediaTypeLabel, 0, 0);

        var mediaTypeValueLabel = new Label
        {
            AutomationId = "MediaTypeValue"
        };
        mediaTypeValueLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.SupplyName"));
        mediaGrid.Add(mediaTypeValueLabel, 1, 0);

        var specificationsLabel = new Label
        {
            FontAttributes = FontAttributes.Bold
        };
        SetTranslatedValue(specificationsLabel, Label.TextProperty, "Specifications");
        mediaGrid.Add(specificationsLabel, 0, 1);

        var specificationsValueLabel = new Label
        {
            AutomationId = "SpecificationsValue"
        };
        specificationsValueLabel.SetBinding(Label.TextProperty, new Binding("PrinterStatusViewModel.SupplyDimensions"));
        mediaGrid.Add(specificationsValueLabel, 1, 1);

        contentGrid.Add(mediaGrid, 0, 4);

        // error logs header
        var errorLogsGrid = new Grid
        {
            Padding = new Thickness(5, 5, 5, 10),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(15)),
                new ColumnDefinition(GridLength.Star))
        };

        var errorLogsBarImage = new Image
        {
            Source = ImageSource.FromFile("bar.png"),
            WidthRequest = 15,
            HeightRequest = 40
        };
        errorLogsGrid.Add(errorLogsBarImage, 0, 0);

        var errorLogsLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontAttributes = FontAttributes.Bold
        };
        SetTranslatedValue(errorLogsLabel, Label.TextProperty, "Error_Logs");
        errorLogsGrid.Add(errorLogsLabel, 1, 0);

        ErrorMessages = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        contentGrid.Add(ErrorMessages, 0, 5);
        ErrorMessages.Add(errorLogsGrid, 0, 0);

        var showLogsLabel = new Label
        {
            Margin = new Thickness(20, 0)
        };
        SetTranslatedValue(showLogsLabel, Label.TextProperty, "Show_Printer_Logs");
        ErrorMessages.Add(showLogsLabel, 0, 1);

        FilterPicker = new PickerWithBorder
        {
            HorizontalOptions = LayoutOptions.Start,
            AutomationId = "ErrorLogFilterPicker"
        };
        FilterPicker.SetValue(Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new Thickness(10, 0));
        FilterPicker.SetBinding(PickerWithBorder.PickerSelectedIndexProperty, new Binding("FilterIndex"));
        FilterPicker.SetBinding(PickerWithBorder.PickerItemSourceProperty, new Binding("FilterList"));
        FilterPicker.SetValue(PickerWithBorder.BorderPaddingProperty, new Thickness(0));
        FilterPicker.SetValue(PickerWithBorder.BorderMarginProperty, new Thickness(0, 0, 0, 10));
        FilterPicker.SetBinding(PickerWithBorder.PickerSelectedIndexChangedCommandProperty, new Binding("FilterSelectedIndexChangedCommand"));
        FilterPicker.SelectedIndexChanged += FilterPicker_SelectedIndexChanged;
        ErrorMessages.Add(FilterPicker, 0, 2);

        // date range
        dpStart = new DatePicker { AutomationId = "DateRangeStart" };
        dpStart.SetBinding(DatePicker.DateProperty, new Binding("SelectedDateStart", BindingMode.TwoWay));
        dpStart.SetBinding(DatePicker.MinimumDateProperty, new Binding("MinDateTime"));
        dpStart.PropertyChanged += OnDateStartChanged;
        dpEnd = new DatePicker { AutomationId = "DateRangeEnd" };
        dpEnd.SetBinding(DatePicker.DateProperty, new Binding("SelectedDateEnd", BindingMode.TwoWay));
        dpEnd.SetBinding(DatePicker.MaximumDateProperty, new Binding("MaxDateTime"));
        dpEnd.PropertyChanged += OnDateEndChanged;
        ErrorMessages.Add(new HorizontalStackLayout { Spacing = 10, Margin = new Thickness(20, 0), Children = { dpStart, dpEnd } }, 0, 3);

        // log list header
        var logHeaderGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.StartAndExpand,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto)),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2)),
                new ColumnDefinition(new GridLength(190)))
        };

        var descriptionLabel = new Label
        {
            TextColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center
        };
        SetTranslatedValue(descriptionLabel, Label.TextProperty, "Description");
        descriptionLabel.SetValue(VisualElement.BackgroundColorProperty, GetStaticResource("AppBarColor"));
        logHeaderGrid.Add(descriptionLabel, 0, 0);

        var dateTimeLabel = new Label
        {
            TextColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center
        };
        SetTranslatedValue(dateTimeLabel, Label.TextProperty, "Date_And_Time");
        dateTimeLabel.SetValue(VisualElement.BackgroundColorProperty, GetStaticResource("AppBarColor"));
        logHeaderGrid.Add(dateTimeLabel, 2, 0);

        ErrorMessages.Add(logHeaderGrid, 0, 4);

        var loadingLabel = new Label
        {
            Margin = new Thickness(10),
            HorizontalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold
        };
        SetTranslatedValue(loadingLabel, Label.TextProperty, "Spinner_Loading");
        loadingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrinterStatusViewModel.LoadingLogs"));
        ErrorMessages.Add(loadingLabel, 0, 5);

        var logListView = new ListView();
        logListView.SetBinding(ListView.ItemsSourceProperty, new Binding("PrinterStatusViewModel.PrinterLog"));
        logListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrinterStatusViewModel.LoadingLogs", converter: inverseBoolConverter));
        logListView.ItemSelected += ListView_ItemSelected;
        logListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
        ErrorMessages.Add(logListView, 0, 5);

        scrollView.Content = contentGrid;
        mainGrid.Add(scrollView, 0, 0);

        // export
        var exportStack = new StackLayout
        {
            Spacing = 10,
            Padding = new Thickness(20),
            VerticalOptions = LayoutOptions.End,
            BackgroundColor = Colors.LightGray
        };

        var exportButton = new Button
        {
            HorizontalOptions = LayoutOptions.Fill,
            AutomationId = "ExportLogsButton"
        };
        SetTranslatedValue(exportButton, Button.TextProperty, "Export_Logs");
        exportButton.SetBinding(Button.CommandProperty, new Binding("ExportLogsCommand", BindingMode.OneTime));
        exportStack.Add(exportButton);

        mainGrid.Add(exportStack, 0, 1);

        Content = mainGrid;
    }

    private object LoadDataTemplate() => CreatePrinterLogItemTemplate().CreateContent();

    /// <summary>
    /// Builds one row per printer log entry: name in a star column that takes the leftover width, a
    /// 2-unit gap, and a fixed 190-unit column for the timestamp, so timestamps line up across
    /// rows.
    /// </summary>
    private static DataTemplate CreatePrinterLogItemTemplate()
    {
        // The factory runs once per created cell, so each row gets its own grid and labels.
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(2)),
                    new ColumnDefinition(new GridLength(190))
                }
            };

            // Word wrap lets long names grow the row in height instead of spilling into the
            // timestamp column.
            var displayNameLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Colors.Black,
                BackgroundColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(displayNameLabel, 0);
            displayNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(PrinterLogDto.DisplayName)));
            grid.Children.Add(displayNameLabel);

            var dateTimeLabel = new Label
            {
                TextColor = Colors.Black,
                BackgroundColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End
            };
            // Column 2 skips the gap column; end alignment right-aligns the time.
            Grid.SetColumn(dateTimeLabel, 2);
            dateTimeLabel.SetBinding(Label.TextProperty, new Binding(nameof(PrinterLogDto.DateTime)));
            grid.Children.Add(dateTimeLabel);

            // Wrapped in a ViewCell because ListView templates must produce cells, not bare views.
            return new ViewCell { View = grid };
        });
    }

    private static void SetTranslatedValue(BindableObject target, BindableProperty property, string key)
    {
        var value = ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        if (value is BindingBase binding)
        {
            target.SetBinding(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    private object GetStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        Application.Current.Resources.TryGetValue(key, out value);
        return value;
    }

    private void LoadComponents()
    {
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["All"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Unacknowledged"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Override"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Errors"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Informational"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Warnings"]);

        if (_viewModel.ActivePrinter != null && _viewModel.ActivePrinter.model != null && (_viewModel.ActivePrinter.model.ToLower().StartsWith("i3300") || _viewModel.ActivePrinter.model.ToLower().Contains("i7500") || _viewModel.ActivePrinter.model.ToLower().Contains("m610e")))
        {
            FilterPicker.PickerSelectedIndex = 1;
            _viewModel.FilterIndex = 1;
            _viewModel.PrinterLog.Clear();
            Task.Run(async () => _viewModel.AcknowledgeLogs()).Wait();
            Task.Run(async () => _viewModel.GetData()).Wait();
        }
        else
        {
            if (Preferences.Default.ContainsKey(StorageConstants.FilterSelectedIndex))
            {
                var storedIndex = Preferences.Default.Get(StorageConstants.FilterSelectedIndex, 0);
                if (storedIndex >= 0 && storedIndex < _viewModel.FilterList.Count)
                {
                    FilterPicker.PickerSelectedIndex = storedIndex;
                    _viewModel.FilterIndex = storedIndex;
                }
            }
        }

        ResetMessageVisibility();

        EnableDisableOkButton();

        MessagingCenter.Subscribe<StatusPageViewModel>(this, "OkButtonEnabled", (sender) =>
        {
            EnableDisableOkButton();
        });

        MessagingCenter.Subscribe<PrinterDiscoveryPage>(this, "FetchLogs", (sender) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _ignoreFilterPickerEvents = true;
                UpdateFilterPicker();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    FilterPicker.PickerSelectedIndex = Preferences.Default.Get(StorageConstants.FilterSelectedIndex, 0);
                    _ignoreFilterPickerEvents = false;
                });
            });

            if (_IsPairedPrinter && _viewModel.ActivePrinter.directConnect)
            {
                _viewModel.ActivePrinter.leaveConnectionOpen = true;
            }

            MessagingCenter.Send(this, StorageConstants.CheckLatestPrinterStatus);

        });

        //handle changing the loc string on languge change
        LocalizationResourceManager.Current.PropertyChanged += (s, e) =>
        {
            UpdateFilterPicker();
        };

        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
    }

    private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var listView = sender as ListView;

        if (listView != null)
        {
            listView.ScrollTo(e.SelectedItem, ScrollToPosition.Start, true);

            if ((RequestedTheme == AppTheme.Dark && IsDarkModeSupported) || (UserAppTheme == AppTheme.Dark && IsDarkModeSupported))
            {
                listView.SelectedItem = null;
            }
        }
    }

    private void FilterPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_ignoreFilterPickerEvents)
        {
            return;
        }

        Preferences.Default.Set(StorageConstants.FilterSelectedIndex, FilterPicker.PickerSelectedIndex);

        _viewModel.PrinterLog.Clear();
        _viewModel.FilterIndex = FilterPicker.PickerSelectedIndex;

        if (_viewModel.ActivePrinter != null && _viewModel.ActivePrinter.model != null && (_viewModel.ActivePrinter.model.ToLower().StartsWith("i3300") || _viewModel.ActivePrinter.model.ToLower().Contains("i7500") || _viewModel.ActivePrinter.model.ToLower().Contains("m610e")))
        {
            FilterPicker.PickerSelectedIndex = 1;
            _viewModel.AcknowledgeLogs();
            InitializeDefaults();
        }

        Task.Run(async () =>
        {
            _viewModel.GetData();
        });
    }

    private void ResetMessageVisibility()
    {
        if (_viewModel.ActivePrinter != null && PrinterConnection.IsValidIp(_viewModel.ActivePrinter.printerIp) && !_viewModel.ActivePrinter.directConnect)
        {
            ErrorMessages.IsVisible = true;
        }
        else
        {
            ErrorMessages.IsVisible = false;
        }
    }

    private void EnableDisableOkButton()
    {
        if (_viewModel.ActivePrinter != null && PrinterConnection.IsValidIp(_viewModel.ActivePrinter.printerIp) && !_viewModel.ActivePrinter.directConnect)
        {
            ErrorMessages.IsVisible = true;
        }
    }

    private void InitializeDefaults()
    {
        _viewModel.MediaIndex = 999999;
        _viewModel.DateRangeIndex = 999999;

        _viewModel.SelectedDateStart = DateTime.MaxValue;
        _viewModel.SelectedDateEnd = DateTime.MinValue;
        _viewModel.SelectedDateStartChanged = DateTime.MaxValue;
        _viewModel.SelectedDateEndChanged = DateTime.MinValue;
    }

    private async void OnDateStartChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "KeyboardFocused")
        {
            if (!dpStart.IsFocused)
            {
                var result = DateTime.Compare(_viewModel.SelectedDateStart, _viewModel.MaxDateTime);
                _viewModel.MinDateTime = _viewModel.SelectedDateStart;

                if (result == 0)
                {
                    _viewModel.SelectedDateStart = DateTime.MaxValue;
                }
                else
                {
                    _viewModel.SelectedDateStart = _viewModel.SelectedDateStart.Date;
                }
            }
        }
    }

    private async void OnDateEndChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "KeyboardFocused")
        {
            if (!dpEnd.IsFocused)
            {
                var result = DateTime.Compare(_viewModel.SelectedDateEnd, _viewModel.MinDateTime);
                _viewModel.MaxDateTime = _viewModel.SelectedDateEnd;

                if (result == 0)
                {
                    _viewModel.SelectedDateEnd = DateTime.MinValue;
                }
                else
                {
                    _viewModel.SelectedDateEnd = _viewModel.SelectedDateEnd.AddHours(23);
                    _viewModel.SelectedDateEnd = _viewModel.SelectedDateEnd.AddMinutes(59);
                    _viewModel.SelectedDateEnd = _viewModel.SelectedDateEnd.AddSeconds(59);
                }
            }
        }
    }

    public void UpdateFilterPicker()
    {
        FilterPicker.Picker.Items.Clear();

        _viewModel.FilterList.Clear();
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["All"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Unacknowledged"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Override"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Errors"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Informational"]);
        _viewModel.FilterList.Add(LocalizationResourceManager.Current["Warnings"]);
    }
}
