/*
 * Builds a printer settings page in code and keeps an editable copy of the printer's name,
 * location, print offsets, tear-off, units, darkness and rotation. OnAppearing calls LoadSettings,
 * which reads each value from the printer status view model and stores them together as a snapshot
 * tuple. CanApply compares the current tuple with that snapshot and checks each value's rule.
 * Every setter goes through Change, and the entries report typing through OnPropertyChanged, so
 * CanApply is raised again after each edit. ApplyAsync sends the values to the printer service and
 * takes a new snapshot.
 */
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Controls;
using CheetahPrintUtility.Converters;
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;
using System.ComponentModel;
using System.Windows.Input;
using CheetahPrintUtility.Contracts;
using GARVARO.MonitoringEngine.Protocol.PICL;
using AsyncCommand = MvvmHelpers.Commands.AsyncCommand;
using PrintEngine.Logging;
using static GARVARO.MonitoringEngine.Protocol.PICL.Constants;

namespace CheetahPrintUtility
{
	public partial class PrinterSettingsPage : BaseContentPage
	{
		#region "Properties"

		// The main ViewModel that displays the printer status.
		public PrinterStatusViewModel PrinterStatusViewModel { get; set; }

		/// <summary>
		/// The printer's name without the model in front of it (the prefix label shows the model);
		/// the whole name when it doesn't start with one. Falls back to an empty string while no
		/// view model is assigned, so bindings never receive null.
		/// </summary>
		public string PrinterName
			=> NameModel == null ? PrinterStatusViewModel?.PrinterName ?? "" : PrinterStatusViewModel.PrinterName.Substring(NameModel.Length).TrimStart();

		/// <summary>
		/// The model the printer's name starts with, which Apply puts back in front of the edited
		/// name; null when it holds none.
		/// </summary>
		private string NameModel
			=> PrinterStatusViewModel?.PrinterName?.StartsWith(PrinterStatusViewModel.PrinterModel) == true ? PrinterStatusViewModel.PrinterModel : null;

		public string UnknownPrinter
		=> TranslationHelper.Instance["Unknown_Printer"];
		#endregion

		#region "Controls"

		/// <summary>
		/// Compared by reference in OnPropertyChanged, so only this entry's text becomes the edited
		/// name.
		/// </summary>
		private EntryWithBorder PrinterNameControl;
		private NumericEntryWithBorder ShiftHorizontalByControl;
		private NumericEntryWithBorder ShiftVerticalByControl;
		private NumericEntryWithBorder AdjustTearoffControl;
		private PickerWithBorder MeasurementPicker;
		private NumericEntryWithBorder PrintDarknessControl;
		private PickerWithBorder RotationPicker;

		#endregion

		#region "Constructors"

		public PrinterSettingsPage()
		{
			InitializeComponent();
			ShowLock = true;
			ShowPrinterDiscovery = true;

			// Runs after the layout is built, so until LoadSettings raises them, PrinterName reads
			// empty and PrinterPrefix reads the unknown-printer text.
			InitializeDataContext();
		}

		#endregion

		#region "Layout"

		/// <summary>
		/// A star row holds a scroll view of titled sections, and an auto row holds the buttons.
		/// The slider and the numeric darkness entry both bind to PrintDarkness. Every length entry
		/// passes through the one converter resource, so they all follow the Unit that
		/// SelectedMeasurementUnits sets on it.
		/// </summary>
		private void InitializeComponent()
		{
			SetBinding(TitleProperty, "Title");
			Resources = new ResourceDictionary
			{
				{ "MilsToUnitOfMeasurementStringConverter", new MilsToUnitOfMeasurementStringConverter() }
			};
			Grid grid = new()
			{
				Padding = new Thickness(0),
				RowSpacing = 20,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition(new GridLength(100, GridUnitType.Star)),
					new RowDefinition(GridLength.Auto)
				}
			};
			ScrollView scrollView = new();
			Grid.SetRow(scrollView, 0);
			VerticalStackLayout contentLayout = new()
			{
				Padding = new Thickness(10, 20),
				Spacing = 5
			};
			Grid nameAndLocationGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image nameAndLocationBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(nameAndLocationBar, 0);
			Grid.SetRow(nameAndLocationBar, 0);
			nameAndLocationGrid.Children.Add(nameAndLocationBar);
			Label nameAndLocationLabel = new()
			{
				Text = "Name_and_Location".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(nameAndLocationLabel, 1);
			Grid.SetRow(nameAndLocationLabel, 0);
			nameAndLocationGrid.Children.Add(nameAndLocationLabel);
			contentLayout.Children.Add(nameAndLocationGrid);
			Label printerNameLabel = new()
			{
				Text = "Printer_Name".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			contentLayout.Children.Add(printerNameLabel);
			Grid nameGrid = new()
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(GridLength.Star)
				}
			};
			Label printerPrefixLabel = new()
			{
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(printerPrefixLabel, 0);
			printerPrefixLabel.SetBinding(Label.TextProperty, nameof(PrinterPrefix));
			nameGrid.Children.Add(printerPrefixLabel);
			// Printer Name
			PrinterNameControl = new()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 0, 10),
				AutomationId = "PrinterName"
			};
			Grid.SetColumn(PrinterNameControl, 1);
			PrinterNameControl.SetBinding(EntryWithBorder.EntryTextProperty, "PrinterName");
			PrinterNameControl.PropertyChanged += OnPropertyChanged;
			nameGrid.Children.Add(PrinterNameControl);
			contentLayout.Children.Add(nameGrid);
			Grid nameCriteriaGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(10),
					new ColumnDefinition(GridLength.Star)
				}
			};
			Label nameBullet1 = new()
			{
				Text = "•"
			};
			Grid.SetRow(nameBullet1, 0);
			Grid.SetColumn(nameBullet1, 0);
			nameCriteriaGrid.Children.Add(nameBullet1);
			Label nameLabel1 = new()
			{
				Text = "Printer_Name_Criteria1".Translate()
			};
			Grid.SetRow(nameLabel1, 0);
			Grid.SetColumn(nameLabel1, 1);
			nameCriteriaGrid.Children.Add(nameLabel1);
			Label nameBullet2 = new()
			{
				Text = "•"
			};
			Grid.SetRow(nameBullet2, 1);
			Grid.SetColumn(nameBullet2, 0);
			nameCriteriaGrid.Children.Add(nameBullet2);
			Label nameLabel2 = new()
			{
				Text = "Printer_Name_Criteria2".Translate(),
				LineBreakMode = LineBreakMode.WordWrap
			};
			Grid.SetRow(nameLabel2, 1);
			Grid.SetColumn(nameLabel2, 1);
			nameCriteriaGrid.Children.Add(nameLabel2);
			contentLayout.Children.Add(nameCriteriaGrid);
			Label printerLocationLabel = new()
			{
				Margin = new Thickness(0, 10, 0, 0),
				Text = "Printer_Location".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			contentLayout.Children.Add(printerLocationLabel);
			EntryWithBorder printerLocationControl = new()
			{
				EntryMaxLength = 30,
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 0, 10),
				AutomationId = "PrinterLocation"
			};
			printerLocationControl.SetBinding(EntryWithBorder.EntryTextProperty, "PrinterLocation");
			printerLocationControl.PropertyChanged += OnPropertyChanged;
			contentLayout.Children.Add(printerLocationControl);
			Grid locationCriteriaGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(10),
					new ColumnDefinition(GridLength.Star)
				},
			};
			Label locationBullet1 = new()
			{
				Text = "•"
			};
			Grid.SetRow(locationBullet1, 0);
			Grid.SetColumn(locationBullet1, 0);
			locationCriteriaGrid.Children.Add(locationBullet1);
			Label locationLabel1 = new()
			{
				Text = "Printer_Location_Criteria1".Translate()
			};
			Grid.SetRow(locationLabel1, 0);
			Grid.SetColumn(locationLabel1, 1);
			locationCriteriaGrid.Children.Add(locationLabel1);
			contentLayout.Children.Add(locationCriteriaGrid);
			Grid printPositionGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image printPositionBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(printPositionBar, 0);
			Grid.SetRow(printPositionBar, 0);
			printPositionGrid.Children.Add(printPositionBar);
			Label printPositionLabel = new()
			{
				Text = "Print_Position_Adjustment".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(printPositionLabel, 1);
			Grid.SetRow(printPositionLabel, 0);
			printPositionGrid.Children.Add(printPositionLabel);
			contentLayout.Children.Add(printPositionGrid);
			Grid shiftPositionGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(30),
					new ColumnDefinition(150),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(40)
				},
				RowSpacing = 15,
				ColumnSpacing = 5
			};
			Label shiftMessageLabel = new()
			{
				Text = "Print_Position_Message1".Translate()
			};
			Grid.SetRow(shiftMessageLabel, 0);
			Grid.SetColumn(shiftMessageLabel, 1);
			Grid.SetColumnSpan(shiftMessageLabel, 3);
			shiftPositionGrid.Children.Add(shiftMessageLabel);
			Image shiftDirectionImage = new Image
			{
				Source = "arrows_horizontal.png"
			};
			Grid.SetRow(shiftDirectionImage, 1);
			Grid.SetColumn(shiftDirectionImage, 0);
			shiftPositionGrid.Children.Add(shiftDirectionImage);
			Label shiftNameLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(shiftNameLabel, 1);
			Grid.SetColumn(shiftNameLabel, 1);
			shiftNameLabel.SetBinding(Label.TextProperty, "ShiftHorizontalByTitle");
			shiftPositionGrid.Children.Add(shiftNameLabel);
			ShiftHorizontalByControl = new()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 10, 10)
			};
			Grid.SetRow(ShiftHorizontalByControl, 1);
			Grid.SetColumn(ShiftHorizontalByControl, 2);
			ShiftHorizontalByControl.SetBinding(NumericEntryWithBorder.EntryTextProperty,
				new Binding("ShiftHorizontalBy",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftHorizontalByControl.SetBinding(NumericEntryWithBorder.MinimumValueProperty,
				new Binding("ShiftHorizontalMinOffset",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftHorizontalByControl.SetBinding(NumericEntryWithBorder.MaximumValueProperty,
				new Binding("ShiftHorizontalMaxOffset",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftHorizontalByControl.SetBinding(NumericEntryWithBorder.MaximumDecimalPlacesProperty,
				"NumberOfDecimalPlaces");
			ShiftHorizontalByControl.PropertyChanged += OnPropertyChanged;
			ShiftHorizontalByControl.AutomationId = "ShiftHorizontalBy";
			shiftPositionGrid.Children.Add(ShiftHorizontalByControl);
			Label horizontalShiftUnitLabel = new();
			Grid.SetRow(horizontalShiftUnitLabel, 1);
			Grid.SetColumn(horizontalShiftUnitLabel, 3);
			horizontalShiftUnitLabel.SetBinding(Label.TextProperty, "SelectedMeasurementUnitsString");
			horizontalShiftUnitLabel.VerticalTextAlignment = TextAlignment.Center;
			shiftPositionGrid.Children.Add(horizontalShiftUnitLabel);
			Image verticalShiftDirectionImage = new Image
			{
				Source = "arrows_vertical.png"
			};
			Grid.SetRow(verticalShiftDirectionImage, 2);
			Grid.SetColumn(verticalShiftDirectionImage, 0);
			shiftPositionGrid.Children.Add(verticalShiftDirectionImage);
			Label shiftVerticalNameLabel = new Label()
			.Translate("Shift_vertical_by");
			Grid.SetRow(shiftVerticalNameLabel, 2);
			Grid.SetColumn(shiftVerticalNameLabel, 1);
			shiftVerticalNameLabel.VerticalTextAlignment = TextAlignment.Center;
			shiftPositionGrid.Children.Add(shiftVerticalNameLabel);
			ShiftVerticalByControl = new()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 10, 10)
			};
			Grid.SetRow(ShiftVerticalByControl, 2);
			Grid.SetColumn(ShiftVerticalByControl, 2);
			ShiftVerticalByControl.SetBinding(NumericEntryWithBorder.EntryTextProperty,
				new Binding("ShiftVerticalBy",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftVerticalByControl.SetBinding(NumericEntryWithBorder.MinimumValueProperty,
				new Binding("MinOffset",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftVerticalByControl.SetBinding(NumericEntryWithBorder.MaximumValueProperty,
				new Binding("MaxOffset",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			ShiftVerticalByControl.SetBinding(NumericEntryWithBorder.MaximumDecimalPlacesProperty,
				"NumberOfDecimalPlaces");
			ShiftVerticalByControl.PropertyChanged += OnPropertyChanged;
			ShiftVerticalByControl.AutomationId = "ShiftVerticalBy";
			shiftPositionGrid.Children.Add(ShiftVerticalByControl);
			Label verticalShiftUnitLabel = new();
			Grid.SetRow(verticalShiftUnitLabel, 2);
			Grid.SetColumn(verticalShiftUnitLabel, 3);
			verticalShiftUnitLabel.SetBinding(Label.TextProperty, "SelectedMeasurementUnitsString");
			verticalShiftUnitLabel.VerticalTextAlignment = TextAlignment.Center;
			shiftPositionGrid.Children.Add(verticalShiftUnitLabel);
			Image printerOrientImage = new Image
			{
				Source = "printer_orientation.png",
				WidthRequest = 100,
				Aspect = Aspect.Center
			};
			Grid.SetRow(printerOrientImage, 3);
			Grid.SetColumn(printerOrientImage, 0);
			Grid.SetColumnSpan(printerOrientImage, 4);
			shiftPositionGrid.Children.Add(printerOrientImage);
			Label shiftMessage2Label = new()
			{
				Text = "Print_Position_Message2".Translate()
			};
			Grid.SetRow(shiftMessage2Label, 4);
			Grid.SetColumn(shiftMessage2Label, 1);
			Grid.SetColumnSpan(shiftMessage2Label, 3);
			shiftPositionGrid.Children.Add(shiftMessage2Label);
			contentLayout.Children.Add(shiftPositionGrid);
			Grid tearoffGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image tearoffBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(tearoffBar, 0);
			Grid.SetRow(tearoffBar, 0);
			tearoffGrid.Children.Add(tearoffBar);
			Label tearoffLabel = new()
			{
				Text = "Tearoff_Position".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(tearoffLabel, 1);
			Grid.SetRow(tearoffLabel, 0);
			tearoffGrid.Children.Add(tearoffLabel);
			contentLayout.Children.Add(tearoffGrid);
			Grid tearOffEditGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(30),
					new ColumnDefinition(150),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(40)
				},
				ColumnSpacing = 5
			};
			Label tearOffMessageLabel = new()
			{
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(tearOffMessageLabel, 0);
			Grid.SetRowSpan(tearOffMessageLabel, 2);
			Grid.SetColumn(tearOffMessageLabel, 1);
			tearOffMessageLabel.SetBinding(Label.TextProperty, "AdjustTearoffTitle");
			tearOffEditGrid.Children.Add(tearOffMessageLabel);
			AdjustTearoffControl = new NumericEntryWithBorder()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 10, 10)
			};
			Grid.SetRow(AdjustTearoffControl, 0);
			Grid.SetColumn(AdjustTearoffControl, 2);
			AdjustTearoffControl.SetBinding(NumericEntryWithBorder.EntryTextProperty,
				new Binding("AdjustTearoff",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			AdjustTearoffControl.SetBinding(NumericEntryWithBorder.MaximumDecimalPlacesProperty,
				"NumberOfDecimalPlaces");
			AdjustTearoffControl.PropertyChanged += OnPropertyChanged;
			AdjustTearoffControl.SetBinding(NumericEntryWithBorder.MinimumValueProperty,
				new Binding("PrinterStatusViewModel.TearOffAdjustMin",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			AdjustTearoffControl.SetBinding(NumericEntryWithBorder.MaximumValueProperty,
				new Binding("PrinterStatusViewModel.TearOffAdjustMax",
					converter: (IValueConverter)Resources["MilsToUnitOfMeasurementStringConverter"],
					converterParameter: "false"));
			AdjustTearoffControl.AutomationId = "TearOffPosition";
			tearOffEditGrid.Children.Add(AdjustTearoffControl);
			Label tearOffUnitLabel = new();
			Grid.SetRow(tearOffUnitLabel, 0);
			Grid.SetColumn(tearOffUnitLabel, 3);
			tearOffUnitLabel.SetBinding(Label.TextProperty, "SelectedMeasurementUnitsString");
			tearOffUnitLabel.VerticalTextAlignment = TextAlignment.Center;
			tearOffEditGrid.Children.Add(tearOffUnitLabel);
			contentLayout.Children.Add(tearOffEditGrid);
			Grid unitsGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image unitsBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(unitsBar, 0);
			Grid.SetRow(unitsBar, 0);
			unitsGrid.Children.Add(unitsBar);
			Label unitsLabel = new()
			{
				Text = "Default_Measurement_Units".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(unitsLabel, 1);
			Grid.SetRow(unitsLabel, 0);
			unitsGrid.Children.Add(unitsLabel);
			contentLayout.Children.Add(unitsGrid);
			Grid unitsEditGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star)
				},
				RowSpacing = 15,
				ColumnSpacing = 5
			}
			;
			MeasurementPicker = new PickerWithBorder
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 0, 10),
				HorizontalOptions = LayoutOptions.Start,
				AutomationId = "MeasurementUnitsList"
			};
			Grid.SetColumn(MeasurementPicker, 0);
			MeasurementPicker.SetBinding(PickerWithBorder.PickerSelectedIndexProperty,
				"SelectedMeasurementUnits");
			MeasurementPicker.SetBinding(PickerWithBorder.PickerItemSourceProperty,
				"MeasurementUnitsList");
			unitsEditGrid.Children.Add(MeasurementPicker);
			contentLayout.Children.Add(unitsEditGrid);
			Grid darknessGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image darknessBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(darknessBar, 0);
			Grid.SetRow(darknessBar, 0);
			darknessGrid.Children.Add(darknessBar);
			Label darknessLabel = new()
			{
				Text = "Print_Darkness".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(darknessLabel, 1);
			Grid.SetRow(darknessLabel, 0);
			darknessGrid.Children.Add(darknessLabel);
			contentLayout.Children.Add(darknessGrid);
			Grid darknessEditGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(40),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(40)
				},
				RowSpacing = 15,
				ColumnSpacing = 5
			};
			ImageButton minusButton = new()
			{
				Source = "minus.png"
			};
			Grid.SetRow(minusButton, 0);
			Grid.SetColumn(minusButton, 0);
			minusButton.SetBinding(ImageButton.CommandProperty, "MinusButtonCommand");
			minusButton.AutomationId = "MinusButton";
			darknessEditGrid.Children.Add(minusButton);
			Slider darknessSlider = new()
			{
				Minimum = -100,
				Maximum = 100
			};
			Grid.SetRow(darknessSlider, 0);
			Grid.SetColumn(darknessSlider, 1);
			darknessSlider.SetBinding(Slider.ValueProperty, "PrintDarkness");
			darknessEditGrid.Children.Add(darknessSlider);
			ImageButton plusButton = new()
			{
				Source = "plus.png"
			};
			Grid.SetRow(plusButton, 0);
			Grid.SetColumn(plusButton, 2);
			plusButton.SetBinding(ImageButton.CommandProperty, "PlusButtonCommand");
			plusButton.AutomationId = "PlusButton";
			darknessEditGrid.Children.Add(plusButton);
			Label lightLabel = new()
			{
				Text = "Light".Translate()
			};
			Grid.SetRow(lightLabel, 1);
			Grid.SetColumn(lightLabel, 0);
			darknessEditGrid.Children.Add(lightLabel);
			Label darkLabel = new()
			{
				Text = "Dark".Translate()
			};
			Grid.SetRow(darkLabel, 1);
			Grid.SetColumn(darkLabel, 2);
			darknessEditGrid.Children.Add(darkLabel);
			PrintDarknessControl = new()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 0, 10),
				WidthRequest = 100
			};
			Grid.SetRow(PrintDarknessControl, 1);
			Grid.SetColumn(PrintDarknessControl, 1);
			PrintDarknessControl.SetBinding(NumericEntryWithBorder.EntryTextProperty, "PrintDarkness");
			PrintDarknessControl.MinimumValue = -100;
			PrintDarknessControl.MaximumValue = 100;
			PrintDarknessControl.AutomationId = "PrintDarkness";
			darknessEditGrid.Children.Add(PrintDarknessControl);
			contentLayout.Children.Add(darknessEditGrid);
			Grid rotationGrid = new()
			{
				Padding = new Thickness(5, 5, 5, 10),
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(15),
					new ColumnDefinition(GridLength.Auto)
				}
			};
			Image rotationBar = new()
			{
				Source = "bar.png",
				WidthRequest = 15,
				HeightRequest = 40
			};
			Grid.SetColumn(rotationBar, 0);
			Grid.SetRow(rotationBar, 0);
			rotationGrid.Children.Add(rotationBar);
			Label contentRotationLabel = new()
			{
				Text = "Content_Rotation".Translate(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetColumn(contentRotationLabel, 1);
			Grid.SetRow(contentRotationLabel, 0);
			rotationGrid.Children.Add(contentRotationLabel);
			contentLayout.Children.Add(rotationGrid);
			Grid contentRotationGrid = new()
			{
				RowDefinitions =
				{
					new RowDefinition(GridLength.Auto)
				},
				ColumnDefinitions =
				{
					new ColumnDefinition(GridLength.Star)
				},
				RowSpacing = 15,
				ColumnSpacing = 5
			};
			RotationPicker = new()
			{
				BorderPadding = new Thickness(0),
				BorderMargin = new Thickness(0, 0, 0, 10),
				HorizontalOptions = LayoutOptions.Start,
				AutomationId = "RotationList"
			};
			Grid.SetColumn(RotationPicker, 0);
			RotationPicker.SetBinding(PickerWithBorder.PickerSelectedIndexProperty,
				"SelectedRotation");
			RotationPicker.SetBinding(PickerWithBorder.PickerItemSourceProperty,
				"RotationList");
			contentRotationGrid.Children.Add(RotationPicker);
			contentLayout.Children.Add(contentRotationGrid);
			scrollView.Content = contentLayout;
			grid.Children.Add(scrollView);
			StackLayout buttonLayout = new()
			{
				Spacing = 10,
				Padding = new Thickness(20),
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.LightGray
			};
			Grid.SetRow(buttonLayout, 1);
			Button printZplFileButton = new Button()
				.Translate("Print_ZPL_File");
			printZplFileButton.SetBinding(Button.CommandProperty, nameof(PrintZplCommand), BindingMode.OneTime);
			printZplFileButton.SetBinding(IsVisibleProperty, nameof(CanPrintZplFile));
			printZplFileButton.HorizontalOptions = LayoutOptions.Fill;
			printZplFileButton.AutomationId = "PrintZPLFileButton";
			buttonLayout.Children.Add(printZplFileButton);
			Button cancelButton = new Button
			{
				Text = "Cancel".Translate()
			};
			cancelButton.SetBinding(Button.CommandProperty, "CancelCommand", BindingMode.OneTime);
			cancelButton.HorizontalOptions = LayoutOptions.Fill;
			cancelButton.AutomationId = "CancelButton";
			buttonLayout.Children.Add(cancelButton);
			Button applyButton = new Button().Translate("Apply");
			applyButton.SetBinding(Button.CommandProperty, "ApplyCommand", BindingMode.OneTime);
			applyButton.HorizontalOptions = LayoutOptions.Fill;
			applyButton.SetBinding(Button.IsEnabledProperty, nameof(CanApply));
			applyButton.AutomationId = "ApplyButton";
			buttonLayout.Children.Add(applyButton);
			grid.Children.Add(buttonLayout);
			Content = grid;
		}

		#endregion

		#region "Settings"

		/// <summary>
		/// Both shift ranges are ±1000 mils, and the same limit is used by the entry bounds and by
		/// CanApply.
		/// </summary>
		private const int OffsetRangeMils = 1000;
		/// <summary>
		/// For example, "Dock 3-A" matches, while an empty name, a 17-character name or "Dock_3"
		/// fails.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex NameRule = new("^[A-Za-z0-9 -]{1,16}$");
		/// <summary>
		/// _editedName holds the name without the model prefix, as typed into the name entry.
		/// </summary>
		private string _editedName, _printerLocation;
		private int _shiftHorizontalBy, _shiftVerticalBy, _adjustTearoff, _selectedMeasurementUnits, _printDarkness, _selectedRotation;
		/// <summary>
		/// The snapshot from EditedSettings, held as a boxed tuple so Equals compares it element by
		/// element. It is null before the first LoadSettings.
		/// </summary>
		private object _printerSettings;

		/// <summary>
		/// The printer's model, shown in front of its name.
		/// </summary>
		public string PrinterPrefix => PrinterStatusViewModel?.PrinterModel ?? UnknownPrinter;

		public string PrinterLocation { get => _printerLocation; set => Change(ref _printerLocation, value); }
		public string ShiftHorizontalByTitle => "Shift_horizontal_by".Translate();
		public string AdjustTearoffTitle => "Adjust_Tearoff_by".Translate();

		/// <summary>
		/// The offsets and the tear-off position in mils, as the printer holds them.
		/// </summary>
		public int ShiftHorizontalBy { get => _shiftHorizontalBy; set => Change(ref _shiftHorizontalBy, value); }
		public int ShiftVerticalBy { get => _shiftVerticalBy; set => Change(ref _shiftVerticalBy, value); }
		public int AdjustTearoff { get => _adjustTearoff; set => Change(ref _adjustTearoff, value); }
		public int ShiftHorizontalMinOffset => -OffsetRangeMils;
		public int ShiftHorizontalMaxOffset => OffsetRangeMils;
		public int MinOffset => -OffsetRangeMils;
		public int MaxOffset => OffsetRangeMils;
		public int NumberOfDecimalPlaces => MilsToUnitOfMeasurementStringConverter.DecimalPlaces(SelectedMeasurementUnits);
		/// <summary>
		/// Index 0 is inches and 1 is millimeters; the picker's selected index is
		/// SelectedMeasurementUnits itself.
		/// </summary>
		public List<string> MeasurementUnitsList { get; } = new() { "Inches".Translate(), "Millimeters".Translate() };
		public string SelectedMeasurementUnitsString => MilsToUnitOfMeasurementStringConverter.UnitName(SelectedMeasurementUnits);

		/// <summary>
		/// Changing the unit shows every length again in the new unit.
		/// </summary>
		public int SelectedMeasurementUnits
		{
			get => _selectedMeasurementUnits;
			set
			{
				((MilsToUnitOfMeasurementStringConverter)Resources["MilsToUnitOfMeasurementStringConverter"]).Unit = value;
				Change(ref _selectedMeasurementUnits, value);
				// The ranges and decimals first, so the entries take the lengths that follow.
				foreach (var propertyName in new[] { nameof(NumberOfDecimalPlaces), nameof(SelectedMeasurementUnitsString), nameof(ShiftHorizontalMinOffset), nameof(ShiftHorizontalMaxOffset),
					nameof(MinOffset), nameof(MaxOffset), nameof(PrinterStatusViewModel), nameof(ShiftHorizontalBy), nameof(ShiftVerticalBy), nameof(AdjustTearoff) })
				{
					RaisePropertyChanged(propertyName);
				}
			}
		}

		/// <summary>
		/// Darker or lighter than the printer's default, in percent.
		/// </summary>
		public int PrintDarkness { get => _printDarkness; set => Change(ref _printDarkness, Math.Clamp(value, -100, 100)); }
		/// <summary>
		/// Each read builds a new command. A step past ±100 is held there by the setter's clamp.
		/// </summary>
		public ICommand MinusButtonCommand => new Command(() => PrintDarkness--);
		public ICommand PlusButtonCommand => new Command(() => PrintDarkness++);

		/// <summary>
		/// The printer's page rotation and ZPL landscape mode, as one choice.
		/// </summary>
		public List<string> RotationList { get; } = new() { "Rotation_Normal".Translate(), "Rotation_180".Translate(), "Rotation_Landscape".Translate(), "Rotation_Landscape_180".Translate() };
		public int SelectedRotation { get => _selectedRotation; set => Change(ref _selectedRotation, value); }

		/// <summary>
		/// True when something changed and every value keeps its rule: the name 1 to 16 letters,
		/// digits, spaces or hyphens, the location up to 30 characters, the lengths in range.
		/// </summary>
		public bool CanApply => !Equals(EditedSettings(), _printerSettings) && NameRule.IsMatch(_editedName ?? "") && (PrinterLocation?.Length ?? 0) <= 30
			&& Math.Abs(ShiftHorizontalBy) <= OffsetRangeMils && Math.Abs(ShiftVerticalBy) <= OffsetRangeMils
			&& AdjustTearoff >= PrinterStatusViewModel?.TearOffAdjustMin && AdjustTearoff <= PrinterStatusViewModel?.TearOffAdjustMax;

		public ICommand ApplyCommand => new AsyncCommand(ApplyAsync, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Could not apply the printer settings"));
		public ICommand CancelCommand => new Command(LoadSettings);
		public ICommand PrintZplCommand => new Command(() => PrinterStatusViewModel.PrintZPLViewModel.PrintZplCommand.Execute(null));
		public bool CanPrintZplFile => PrinterStatusViewModel?.PrintZPLViewModel.CanPrintZplFile == true;

		/// <summary>
		/// Raises the change even when the value is the same. CallerMemberName supplies the calling
		/// property's name.
		/// </summary>
		private void Change<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			field = value;
			RaisePropertyChanged(name);
			RaisePropertyChanged(nameof(CanApply));
		}

		/// <summary>
		/// Covers every edited value, so changing any one of them makes CanApply differ from the
		/// snapshot.
		/// </summary>
		private object EditedSettings() => (_editedName, PrinterLocation, ShiftHorizontalBy, ShiftVerticalBy, AdjustTearoff, SelectedMeasurementUnits, PrintDarkness, SelectedRotation);

		/// <summary>
		/// An edit in one of the entries; the name's is kept here, since the page shows the
		/// printer's name.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only changes to the entry text count; other control property changes are ignored.
			if (e.PropertyName == nameof(EntryWithBorder.EntryText))
			{
				if (sender == PrinterNameControl)
				{
					_editedName = PrinterNameControl.EntryText;
				}
				RaisePropertyChanged(nameof(CanApply));
			}
		}

		/// <summary>
		/// Shows the printer's current settings, as UpdatePrinterSettings sets them.
		/// </summary>
		private void LoadSettings()
		{
			var printer = PrinterStatusViewModel;
			// A missing or non-numeric value reads as 0.
			int Value(PICLProperty property) => int.TryParse(printer.ValueOf(property), out var value) ? value : 0;
			_editedName = PrinterName;
			PrinterLocation = printer.ValueOf(ConstPICLProperties.PrinterLocation);
			SelectedMeasurementUnits = Value(ConstPICLProperties.MeasurementUnit);
			ShiftHorizontalBy = Value(ConstPICLProperties.UserXOffset);
			ShiftVerticalBy = Value(ConstPICLProperties.UserYOffset);
			AdjustTearoff = Value(ConstPICLProperties.TearOffAdjust);
			// The stored value is 100 times the shown one, and integer division drops the
			// remainder. For example, 1250 shows as 12, and Apply would send 1200.
			PrintDarkness = Value(ConstPICLProperties.UserDensityAdjustment) / 100;
			// RotatePage adds 1 and ZplLandscapeMode adds 2, so both true gives 3, the fourth
			// RotationList entry. ApplyAsync decodes it back.
			SelectedRotation = (printer.ValueOf(ConstPICLProperties.RotatePage) == "true" ? 1 : 0) + (printer.ValueOf(ConstPICLProperties.ZplLandscapeMode) == "true" ? 2 : 0);
			// Taken after every setter has run, so CanApply stays false until the user edits
			// something.
			_printerSettings = EditedSettings();
			RaisePropertyChanged(nameof(PrinterName));
			RaisePropertyChanged(nameof(PrinterPrefix));
			RaisePropertyChanged(nameof(CanApply));
			RaisePropertyChanged(nameof(CanPrintZplFile));
		}

		private async Task ApplyAsync()
		{
			// The model is put back with a space, so model "M" and the edit "Front Desk" send "M
			// Front Desk". An odd SelectedRotation means rotate page, and 2 or more means
			// landscape.
			await PrinterStatusViewModel.PiclBmpService.UpdatePrinterSettings(NameModel == null ? _editedName : $"{NameModel} {_editedName}", PrinterLocation, AdjustTearoff, ShiftHorizontalBy, ShiftVerticalBy,
				SelectedMeasurementUnits, PrintDarkness * 100, SelectedRotation % 2 == 1, SelectedRotation >= 2);
			Common.GetInstance<IAnalyticsService>()?.LogEvent(GoogleAnalyticsConstants.PrinterSettingsChanged);
			// Reached only if the update returns. If it throws, the command logs the error and the
			// old snapshot stays, so Apply remains enabled.
			_printerSettings = EditedSettings();
			RaisePropertyChanged(nameof(CanApply));
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Reloads on every appearance, which discards edits that were never applied.
			LoadSettings();
		}

		#endregion

		#region "Initialize MVVM ViewModels"

		private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			// Relays the view model's property name unchanged so the page raises the same change
			// notification.
			RaisePropertyChanged(e.PropertyName);
		}

		void InitializeDataContext()
		{
			PrinterStatusViewModel = App.VmLocator.PrinterStatusViewModel;
			// Changes in the view model reach bindings on this page, such as CanPrintZplFile.
			PrinterStatusViewModel.PropertyChanged += OnViewModelPropertyChanged;
			// Registers this page with the ZPL print view model so that view model can reach it
			// when a file is printed.
			PrinterStatusViewModel.PrintZPLViewModel.RegisterOnPrintZpl(this);
		}

		protected override void OnPropertyChanged(string? propertyName)
		{
			// Property changes can be raised from background threads, so the notification is
			// marshalled onto the UI dispatcher before bindings react to it.
			if (Application.Current?.Dispatcher.IsDispatchRequired == true)
			{
				Application.Current.Dispatcher.Dispatch(() => base.OnPropertyChanged(propertyName));
			}
			else
			{
				base.OnPropertyChanged(propertyName);
			}
		}

		#endregion
	}
}
