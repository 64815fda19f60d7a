/*
 * Builds the firmware and label library update page entirely in code, binding its controls by path
 * to the page's binding context. The constructor runs InitializeComponent, which shows one of two
 * firmware sections depending on IsBle (the second through InverseBoolConverter) and then the
 * label library sections, all inside one scroll view. Static helpers build the repeated pieces:
 * bar images, translated headers and captions, grids with fixed columns and auto-height rows,
 * status images, command buttons and bound value labels.
 */
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Converters;
using CheetahPrintUtility.ExtensionMethods;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CheetahPrintUtility
{
    public partial class FirmwareUpdatePage : BaseContentPage
    {
        public FirmwareUpdatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Children given no row or column land in row 0, column 0, which is how each bar image
        /// sits in the narrow first column beside its header.
        /// </summary>
        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            Resources = new ResourceDictionary();
            Resources.Add("InverseBoolConverter", inverseBoolConverter);

            this.SetBinding(TitleProperty, "Title");
            ShowLock = true;
            ShowPrinterDiscovery = true;

            // Bluetooth connection: firmware can only be updated over the network
            var bleGrid = new Grid
            {
                Padding = new Thickness(5, 5, 5, 10),
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(10)),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(15)),
                    new ColumnDefinition(new GridLength(300)),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            bleGrid.Children.Add(CreateBar());

            var bleHeader = CreateSectionHeader("Firmware_Update_Network");
            Grid.SetColumnSpan(bleHeader, 2);
            bleGrid.Children.Add(bleHeader);

            var connectionImage = new Image
            {
                Source = ImageSource.FromFile("wifi_ethernet.png"),
                Aspect = Aspect.AspectFill,
                WidthRequest = 48,
                HeightRequest = 48
            };
            Grid.SetRow(connectionImage, 3);
            Grid.SetColumn(connectionImage, 1);
            bleGrid.Children.Add(connectionImage);

            var bleMessage1 = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(bleMessage1, 4);
            Grid.SetColumn(bleMessage1, 1);
            Grid.SetColumnSpan(bleMessage1, 2);
            bleMessage1.SetBinding(Label.TextProperty, "Message1");
            bleGrid.Children.Add(bleMessage1);

            var bleMessage2 = new Label { HorizontalOptions = LayoutOptions.Start };
            Grid.SetRow(bleMessage2, 5);
            Grid.SetColumn(bleMessage2, 1);
            Grid.SetColumnSpan(bleMessage2, 2);
            bleMessage2.SetValue(Label.TextProperty, Translate("BLE_Firmware_Message2"));
            bleGrid.Children.Add(bleMessage2);

            var bleLayout = new VerticalStackLayout();
            bleLayout.SetBinding(IsVisibleProperty, "IsBle");
            bleLayout.Children.Add(bleGrid);

            // Network connection: firmware update from the store or from a local file
            var networkLayout = new VerticalStackLayout();
            networkLayout.SetBinding(IsVisibleProperty, "IsBle", converter: inverseBoolConverter);

            var firmwareNetworkHeaderGrid = CreateSectionGrid(1);
            firmwareNetworkHeaderGrid.Children.Add(CreateBar());
            firmwareNetworkHeaderGrid.Children.Add(CreateSectionHeader("Firmware_Update_Network"));
            networkLayout.Children.Add(firmwareNetworkHeaderGrid);

            var firmwareGrid = CreateActionGrid(6);
            firmwareGrid.Children.Add(CreateStatusImage("FirmwareImage"));
            firmwareGrid.Children.Add(CreateActionButton("Update_Now", "UpdateFirmwareCommand", "CanUpdateFirmware", "FirmwareUpdateNowButton"));
            firmwareGrid.Children.Add(CreateCaption("Current_Firmware", 2, null));
            firmwareGrid.Children.Add(CreateValue("PrinterStatusViewModel.FirmwareVersion", 3, "CurrentFirmwareValue", null));
            firmwareGrid.Children.Add(CreateCaption("New_Version_Available", 4, "CanUpdateFirmware"));
            firmwareGrid.Children.Add(CreateValue("AppStoreFirmware.FirmwareVersion", 5, "NewFirmwareValue", "CanUpdateFirmware"));
            networkLayout.Children.Add(firmwareGrid);

            var firmwareLocalHeaderGrid = CreateSectionGrid(1);
            firmwareLocalHeaderGrid.Children.Add(CreateBar());
            firmwareLocalHeaderGrid.Children.Add(CreateSectionHeader("Firmware_Upgrade_Local"));
            networkLayout.Children.Add(firmwareLocalHeaderGrid);

            var firmwareBrowseGrid = CreateActionGrid(1);
            firmwareBrowseGrid.Children.Add(CreateActionButton("Browse_And_Update", "BrowseFirmwareCommand", "CanBrowseFirmware", "BrowseFirmwareButton"));
            networkLayout.Children.Add(firmwareBrowseGrid);

            var contentLayout = new VerticalStackLayout
            {
                Padding = new Thickness(10, 20),
                Spacing = 30
            };
            contentLayout.Children.Add(bleLayout);
            contentLayout.Children.Add(networkLayout);
            contentLayout.Children.Add(new BoxView { HeightRequest = 2 });

            // Label library
            var labelLibraryHeaderGrid = CreateSectionGrid(2);
            labelLibraryHeaderGrid.RowSpacing = 5;
            labelLibraryHeaderGrid.Children.Add(CreateBar());
            labelLibraryHeaderGrid.Children.Add(CreateSectionHeader("Label_Library_Network"));
            var labelLibraryMessage = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(labelLibraryMessage, 1);
            Grid.SetRow(labelLibraryMessage, 1);
            labelLibraryMessage.SetValue(Label.TextProperty, Translate("Label_Library_Message"));
            labelLibraryHeaderGrid.Children.Add(labelLibraryMessage);
            contentLayout.Children.Add(labelLibraryHeaderGrid);

            var labelLibraryGrid = CreateActionGrid(6);
            labelLibraryGrid.Children.Add(CreateStatusImage("LabelLibraryImage"));
            labelLibraryGrid.Children.Add(CreateActionButton("Update_Now", "UpdateLabelLibraryCommand", "CanUpdateLabelLibrary", "LabelLibraryUpdateNowButton"));
            labelLibraryGrid.Children.Add(CreateCaption("Current_Version", 2, null));
            labelLibraryGrid.Children.Add(CreateValue("PrinterStatusViewModel.LabelLibraryFileVersion", 3, "CurrentLabelLibraryVersionValue", null));
            labelLibraryGrid.Children.Add(CreateCaption("New_Version_Available", 4, "CanUpdateLabelLibrary"));
            labelLibraryGrid.Children.Add(CreateValue("AppStoreLabelLibrary.LabelLibraryVersion", 5, "NewLabelLibraryVersionValue", "CanUpdateLabelLibrary"));
            contentLayout.Children.Add(labelLibraryGrid);

            var labelLibraryLocalHeaderGrid = CreateSectionGrid(1);
            labelLibraryLocalHeaderGrid.Children.Add(CreateBar());
            labelLibraryLocalHeaderGrid.Children.Add(CreateSectionHeader("Label_Library_Local"));
            contentLayout.Children.Add(labelLibraryLocalHeaderGrid);

            var labelLibraryBrowseGrid = CreateActionGrid(1);
            labelLibraryBrowseGrid.Children.Add(CreateActionButton("Browse_And_Update", "BrowseLabelLibraryCommand", "CanBrowseLabelLibrary", "BrowseLabelLibraryButton"));
            contentLayout.Children.Add(labelLibraryBrowseGrid);

            var rootGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 20,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = { new RowDefinition(GridLength.Star) }
            };
            rootGrid.Children.Add(new ScrollView { Content = contentLayout });

            Content = rootGrid;
        }

        private static object Translate(string key)
        {
            // Runs the markup extension outside XAML with a null service provider, so the key's
            // translation must not need one.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Image CreateBar()
        {
            return new Image
            {
                Source = ImageSource.FromFile("bar.png"),
                WidthRequest = 15,
                HeightRequest = 40
            };
        }

        private static Label CreateSectionHeader(string textKey)
        {
            var header = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            // Column 1 puts the header beside the bar in column 0; the row stays at 0.
            Grid.SetColumn(header, 1);
            header.SetValue(Label.TextProperty, Translate(textKey));
            return header;
        }

        private static Grid CreateSectionGrid(int rowCount)
        {
            var grid = new Grid
            {
                Padding = new Thickness(5, 5, 5, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(15)),
                    new ColumnDefinition(new GridLength(20, GridUnitType.Star))
                }
            };
            // Header grids ask for one row, or two when a message label goes in row 1.
            for (int i = 0; i < rowCount; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }
            return grid;
        }

        /// <summary>
        /// Six-row grids put the status image and button in row 0 and caption and value pairs in
        /// rows 2 to 5; row 1 stays empty, so its auto height is zero.
        /// </summary>
        private static Grid CreateActionGrid(int rowCount)
        {
            var grid = new Grid
            {
                Padding = new Thickness(5, 5, 5, 10),
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(50)),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            for (int i = 0; i < rowCount; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }
            return grid;
        }

        private static Image CreateStatusImage(string sourcePath)
        {
            var image = new Image
            {
                WidthRequest = 32,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.End
            };
            image.SetBinding(Image.SourceProperty, sourcePath);
            return image;
        }

        private static Button CreateActionButton(string textKey, string commandPath, string enabledPath, string automationId)
        {
            var button = new Button
            {
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = automationId
            };
            Grid.SetColumn(button, 1);
            button.SetValue(Button.TextProperty, Translate(textKey));
            // OneTime reads the command once when the binding context is applied, so a command
            // replaced later is not picked up.
            button.SetBinding(Button.CommandProperty, commandPath, BindingMode.OneTime);
            button.SetBinding(IsEnabledProperty, enabledPath);
            return button;
        }

        private static Label CreateCaption(string textKey, int row, string visiblePath)
        {
            var caption = new Label { Padding = new Thickness(0, 5, 0, 0) };
            Grid.SetRow(caption, row);
            Grid.SetColumn(caption, 1);
            caption.SetValue(Label.TextProperty, Translate(textKey));
            // A null path keeps the caption always visible; "new version" captions pass the same
            // flag that enables the matching button.
            if (visiblePath != null)
            {
                caption.SetBinding(IsVisibleProperty, visiblePath);
            }
            return caption;
        }

        private static Label CreateValue(string textPath, int row, string automationId, string visiblePath)
        {
            var value = new Label { AutomationId = automationId };
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            // Dotted paths read nested properties, for example FirmwareVersion on the context's
            // PrinterStatusViewModel.
            value.SetBinding(Label.TextProperty, textPath);
            if (visiblePath != null)
            {
                value.SetBinding(IsVisibleProperty, visiblePath);
            }
            return value;
        }
    }
}
