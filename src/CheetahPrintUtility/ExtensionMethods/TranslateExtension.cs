using CheetahPrintUtility.Helpers;

namespace CheetahPrintUtility.ExtensionMethods;

/// <summary>
/// {extensionMethods:Translate Text=Key} in XAML: a binding to the key's text, which follows
/// culture changes. Code may call ProvideValue with no service provider.
/// </summary>
[ContentProperty(nameof(Text))]
[AcceptEmptyServiceProvider]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Text { get; set; }

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
        => new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

public static class TranslateExtensions
{
    public static string Translate(this string key) => LocalizationResourceManager.Current[key];

    public static string Localize(this string key) => key.Translate();

    /// <summary>
    /// Binds the label's or button's text to the key's text.
    /// </summary>
    public static T Translate<T>(this T element, string key) where T : BindableObject
    {
        var property = element is Button ? Button.TextProperty : Label.TextProperty;
        element.SetBinding(property, new TranslateExtension { Text = key }.ProvideValue(null));
        return element;
    }
}

public class TranslationHelper
{
    public static TranslationHelper Instance { get; } = new TranslationHelper();

    public string this[string key] => LocalizationResourceManager.Current[key];
}
