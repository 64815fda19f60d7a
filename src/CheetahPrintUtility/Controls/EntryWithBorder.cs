using System.Windows.Input;

namespace CheetahPrintUtility.Controls;

/// <summary>
/// An Entry inside a Border. EntryText binds two ways and takes only the texts the entry
/// accepts; EntryTextChanged runs with each new text.
/// </summary>
public class EntryWithBorder : BorderedView
{
    public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(nameof(EntryText), typeof(string), typeof(EntryWithBorder), null, BindingMode.TwoWay,
        propertyChanged: (entry, oldValue, newValue) => ((EntryWithBorder)entry).Entry.Text = (string)newValue);
    public static readonly BindableProperty EntryTextChangedProperty = BindableProperty.Create(nameof(EntryTextChanged), typeof(ICommand), typeof(EntryWithBorder));
    public static readonly BindableProperty EntryIsPasswordProperty = BindableProperty.Create(nameof(EntryIsPassword), typeof(bool), typeof(EntryWithBorder), false);
    public static readonly BindableProperty EntryMaxLengthProperty = BindableProperty.Create(nameof(EntryMaxLength), typeof(int), typeof(EntryWithBorder), int.MaxValue);

    public EntryWithBorder()
    {
        Entry = new Entry();
        Entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(EntryIsPassword), source: this));
        Entry.SetBinding(Entry.MaxLengthProperty, new Binding(nameof(EntryMaxLength), source: this));
        // A text is checked before it goes on; a refused one is put back to the last taken.
        Entry.TextChanged += (sender, e) =>
        {
            if (e.NewTextValue == EntryText)
            {
                return;
            }
            if (!Accepts(e.NewTextValue))
            {
                Entry.Text = EntryText;
                return;
            }
            EntryText = e.NewTextValue;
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
