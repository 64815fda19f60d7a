using System.Windows.Input;

namespace CheetahPrintUtility.Controls;

/// <summary>
/// An Entry inside a Border. EntryText binds two ways; EntryTextChanged runs with the new text.
/// </summary>
public class EntryWithBorder : BorderedView
{
    public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText), typeof(string), typeof(EntryWithBorder), null, BindingMode.TwoWay);
    public static readonly BindableProperty EntryTextChangedProperty = BindableProperty.Create(nameof(EntryTextChanged), typeof(ICommand), typeof(EntryWithBorder));
    public static readonly BindableProperty EntryIsPasswordProperty = BindableProperty.Create(nameof(EntryIsPassword), typeof(bool), typeof(EntryWithBorder), false);
    public static readonly BindableProperty EntryMaxLengthProperty = BindableProperty.Create(nameof(EntryMaxLength), typeof(int), typeof(EntryWithBorder), int.MaxValue);

    public EntryWithBorder()
    {
        Entry = new Entry();
        Entry.SetBinding(Entry.TextProperty, new Binding(nameof(EntryText), BindingMode.TwoWay, source: this));
        Entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(EntryIsPassword), source: this));
        Entry.SetBinding(Entry.MaxLengthProperty, new Binding(nameof(EntryMaxLength), source: this));
        Entry.TextChanged += (sender, e) =>
        {
            if (!Accepts(e.NewTextValue))
            {
                Entry.Text = e.OldTextValue;
                return;
            }
            EntryTextChanged?.Execute(e.NewTextValue);
        };
        ShowInBorder(Entry);
    }

    public Entry Entry { get; }

    public string EntryText
    {
        get => (string)GetValue(EntryTextProperty);
        set => SetValue(EntryTextProperty, value);
    }

    public ICommand EntryTextChanged
    {
        get => (ICommand)GetValue(EntryTextChangedProperty);
        set => SetValue(EntryTextChangedProperty, value);
    }

    public bool EntryIsPassword
    {
        get => (bool)GetValue(EntryIsPasswordProperty);
        set => SetValue(EntryIsPasswordProperty, value);
    }

    public int EntryMaxLength
    {
        get => (int)GetValue(EntryMaxLengthProperty);
        set => SetValue(EntryMaxLengthProperty, value);
    }

    /// <summary>
    /// Whether the entry may take this text; a refused text is put back to the one before.
    /// </summary>
    protected virtual bool Accepts(string text) => true;
}
