namespace CloudFileProvider.UI.Mobile;
/// <summary>
/// Event args for the FileBrowserError event.
/// </summary>
public class FileBrowserErrorEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the exception that occurred.
    /// </summary>
    /// <value>The exception.</value>
    public Exception Exception { get; set; }

    /// <summary>
    /// Event args for the FileBrowserError event.
    /// </summary>
    public FileBrowserErrorEventArgs()
    {
        //empty
    }

    /// <summary>
    /// Event args for the FileBrowserError event.
    /// </summary>
    /// <param name="exception"><see cref="Exception"/>.</param>
    public FileBrowserErrorEventArgs(Exception exception)
    {
        // The exception is stored as given; a null argument leaves Exception null, so handlers
        // should check it.
        Exception = exception;
    }
}
