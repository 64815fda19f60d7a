/*
 * Builds the page that lists files being imported. The constructor passes the page model to the
 * base page and loads the XAML. It then gives every ListView in the page's visual tree the same
 * row template, built in code. Each row binds a name label and a check image to an
 * ImportFileViewModel.
 */
using CheetahPrintUtility.BaseClasses;
using CheetahPrintUtility.ViewModels;

namespace CheetahPrintUtility;

public partial class ImportFilesPage : BaseContentPage
{
	public ImportFilesPage(ImportFilesPageModel importFilesViewModel) : base(importFilesViewModel)
	{
		InitializeComponent();
		// This runs after InitializeComponent because the ListViews are only in the visual tree
		// once the XAML has loaded.
		foreach (var list in ((IVisualTreeElement)this).GetVisualTreeDescendants().OfType<ListView>())
		{
			list.ItemTemplate = CreateImportFileTemplate();
		}
	}

	/// <summary>
	/// Setting the selection back to null means a tapped row does not stay highlighted.
	/// </summary>
	public void ListView_ItemSelected(object s, SelectedItemChangedEventArgs e)
	{
		((ListView)s).SelectedItem = null;
	}

    private static DataTemplate CreateImportFileTemplate()
    {
        // The factory runs for each cell created, so every row gets its own grid and controls.
        return new DataTemplate(() =>
        {
            // The star column takes the width left for the name, a 2-unit column adds a gap, and
            // the fixed 80-unit column holds the check image.
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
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
            Grid.SetRow(nameLabel, 2);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, nameof(ImportFileViewModel.Name));
            grid.Children.Add(nameLabel);

            var doneImage = new Image
            {
                Source = ImageSource.FromFile("check_green.png"),
                HeightRequest = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(doneImage, 2);
            Grid.SetColumn(doneImage, 2);
            // The check is shown only while the row's IsDone value is true.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ImportFileViewModel.IsDone));
            grid.Children.Add(doneImage);

            return new ViewCell { View = grid };
        });
    }
}
