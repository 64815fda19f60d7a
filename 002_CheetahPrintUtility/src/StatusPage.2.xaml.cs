using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.Data;
using CheetahPrintUtility.Helpers;
using CheetahPrintUtility.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PE.Common.Framework;
using PE.Logging;
using PE.PrinterServices;
using PrintEngine.Common;

namespace CheetahPrintUtility;

public partial class StatusPage : BaseContentPage
{

    public StatusPage()
    {
        InitializeComponent();
    }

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
}
