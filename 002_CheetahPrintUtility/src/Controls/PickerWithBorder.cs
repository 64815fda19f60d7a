using System.Collections;
using System.Windows.Input;

namespace CheetahPrintUtility.Controls;

/// <summary>
/// A Picker inside a Border. PickerSelectedIndex binds two ways; PickerSelectedIndexChangedCommand
/// runs with the new index.
/// </summary>
public class PickerWithBorder : BorderedView
{
    public static readonly BindableProperty PickerSelectedIndexProperty = BindableProperty.Create(nameof(PickerSelectedIndex), typeof(int), typeof(PickerWithBorder), -1, BindingMode.TwoWay);
    public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create(nameof(PickerItemSource), typeof(IList), typeof(PickerWithBorder));
    public static readonly BindableProperty PickerSelectedIndexChangedCommandProperty = BindableProperty.Create(nameof(PickerSelectedIndexChangedCommand), typeof(ICommand), typeof(PickerWithBorder));

    public PickerWithBorder()
    {
        Picker = new Picker();
        Picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(PickerItemSource), source: this));
        Picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(PickerSelectedIndex), BindingMode.TwoWay, source: this));
        Picker.SelectedIndexChanged += (sender, e) => PickerSelectedIndexChangedCommand?.Execute(Picker.SelectedIndex);
        ShowInBorder(Picker);
    }

    public Picker Picker { get; }

    public int PickerSelectedIndex
    {
        get => (int)GetValue(PickerSelectedIndexProperty);
        set => SetValue(PickerSelectedIndexProperty, value);
    }

    public IList PickerItemSource
    {
        get => (IList)GetValue(PickerItemSourceProperty);
        set => SetValue(PickerItemSourceProperty, value);
    }

    public ICommand PickerSelectedIndexChangedCommand
    {
        get => (ICommand)GetValue(PickerSelectedIndexChangedCommandProperty);
        set => SetValue(PickerSelectedIndexChangedCommandProperty, value);
    }
}
