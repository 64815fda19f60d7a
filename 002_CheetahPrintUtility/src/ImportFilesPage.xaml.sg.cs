using CheetahPrintUtility.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CheetahPrintUtility
{
    public partial class ImportFilesPage
    {
        /// <summary>
        /// Builds the template for one import-list row; the returned ViewCell inherits the row's
        /// ImportFileViewModel as binding context, so both bindings resolve against it.
        /// </summary>
        private static object CreateImportFileCell()
        {
            // Columns are name (fills remaining width), a 2-unit gap, and a fixed 80-unit slot for
            // the check mark.
            var grid = new Grid
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(2)),
                    new ColumnDefinition(new GridLength(80))
                }
            };

            var nameLabel = new Label
            {
                TextColor = Colors.Black,
                BackgroundColor = Colors.White,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(nameLabel, 0);
            // Binds by path name, so renaming Name breaks it silently.
            nameLabel.SetBinding(Label.TextProperty, nameof(ImportFileViewModel.Name));
            grid.Children.Add(nameLabel);

            var doneImage = new Image
            {
                Source = ImageSource.FromFile("check_green.png"),
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(doneImage, 2);
            // The check mark shows only while IsDone is true.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ImportFileViewModel.IsDone));
            grid.Children.Add(doneImage);

            return new ViewCell { View = grid };
        }
    }
}
