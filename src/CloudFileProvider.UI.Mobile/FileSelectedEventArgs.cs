using OblaTro.Models;

namespace CloudFileProvider.UI.Mobile;
/// <summary>
/// Event args for the FileSelected event.
/// </summary>
public class FileSelectedEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the selected file.
    /// </summary>
    /// <value>The file.</value>
    public FileModel File { get; set; }

    /// <summary>
    /// Event args for the FileSelected event.
    /// </summary>
    public FileSelectedEventArgs()
    {
        //empty
    }

    /// <summary>
    /// Event args for the FileSelected event.
    /// </summary>
    /// <param name="file">File.</param>
    public FileSelectedEventArgs(FileModel file)
    {
        // The file is stored as given and may be null, so handlers should not assume a selection
        // exists.
        File = file;
    }
}
