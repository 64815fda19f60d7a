/*
 * Unit checks for small library pieces that need no printer: FileModel's extension rule and three
 * display converters. Each converter is called directly through Convert with a string target type,
 * no parameter and a fixed culture, so the formatted text is predictable.
 */
using System.Globalization;
using CloudFileProvider.UI.Mobile.Converters;
using OblaTro.Models;

namespace CheetahPrintUtility.Tests;

public class LibraryTests
{
    [Fact]
    public void FileExtension_IsEmptyForFoldersAndTheLastSuffixForFiles()
    {
        // A folder gets no extension even when its path ends in a dot-suffix.
        Assert.Equal("", new FileModel { Path = "a/b.tar.gz", IsFolder = true }.FileExtension);
        // Only the last suffix counts, so "b.tar.gz" gives ".gz" with the dot included.
        Assert.Equal(".gz", new FileModel { Path = "a/b.tar.gz" }.FileExtension);
        Assert.Equal("", new FileModel { Path = "a/README" }.FileExtension);
    }

    [Fact]
    public void DateTimeConverter_ShowsShortDateWithTwoDigitYear_AndNothingForNull()
    {
        var converter = new DateTimeDisplayValueConverter();
        var culture = CultureInfo.GetCultureInfo("en-US");
        // With en-US, the short date has a two-digit year, so March 5 shows as month/day/yy.
        Assert.Equal("3/5/24", converter.Convert(new DateTime(2024, 3, 5), typeof(string), null, culture));
        Assert.Equal("", converter.Convert(null, typeof(string), null, culture));
    }

    [Fact]
    public void FileSizeConverter_ScalesToTheUnit_AndShowsNothingForEmptySizes()
    {
        var converter = new FileSizeDisplayValueConverter();
        var culture = CultureInfo.InvariantCulture;
        // CurrentCulture is set as well as passed in, so formatting that reads the thread culture
        // also uses "." as the decimal separator.
        CultureInfo.CurrentCulture = culture;
        // 1536 bytes is 1536 / 1024 = 1.5, written with no space before the unit. Sizes below 1024
        // stay in bytes.
        Assert.Equal("1.5KB", converter.Convert(1536L, typeof(string), null, culture));
        Assert.Equal("512B", converter.Convert(512L, typeof(string), null, culture));
        Assert.Equal("", converter.Convert(0L, typeof(string), null, culture));
        // Zero, negative and non-numeric input all give an empty string rather than an error.
        Assert.Equal("", converter.Convert(-5L, typeof(string), null, culture));
        Assert.Equal("", converter.Convert("not a size", typeof(string), null, culture));
    }

    [Fact]
    public void PathToFilenameConverter_KeepsOnlyTheName()
    {
        Assert.Equal("label.zpl", new PathToFilenameValueConverter().Convert("/Store/Files/label.zpl", typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("", new PathToFilenameValueConverter().Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
    }
}
