using System.Windows.Input;

namespace CheetahPrintUtility.Dependencies;

/// <summary>
/// The open-source packages the app uses from one author.
/// </summary>
public class OpenSourceAuthorList
{
    public string AuthorName { get; set; }
    public List<OpenSourcePackage> PackageList { get; set; }
}

/// <summary>
/// One package; tapping it opens its licence.
/// </summary>
public class OpenSourcePackage
{
    public string Name { get; set; }
    public string Version { get; set; }
    public string Url { get; set; }
    public ICommand PackageTapped { get; } = new Command<string>(async url => await Launcher.Default.OpenAsync(url));
}
