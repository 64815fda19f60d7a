using CheetahPrintUtility.BaseClasses;

namespace CheetahPrintUtility;

public partial class ImportFilesPage : BaseContentPage
{
	/// <summary>
	/// The model becomes the binding context through the base constructor.
	/// </summary>
	public ImportFilesPage(ImportFilesPageModel importFilesViewModel) : base(importFilesViewModel)
	{
		InitializeComponent();
	}

	/// <summary>
	/// Clearing the selection stops rows from staying highlighted, so a tapped file can be tapped
	/// again.
	/// </summary>
	public void ListView_ItemSelected(object s, SelectedItemChangedEventArgs e)
	{
		((ListView)s).SelectedItem = null;
	}
}
