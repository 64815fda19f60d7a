/*
 * Keeps an inner Picker and the bindable properties in step in both directions. Items from
 * PickerItemSource are copied as strings into Picker.Items, and a source that raises
 * CollectionChanged is followed until it is replaced. Every change of the inner index passes
 * through one handler. There, _reloading silences refills and _selecting marks code-pushed
 * changes, so only user picks run the command.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;

namespace CheetahPrintUtility.Controls;

/// <summary>
/// A Picker inside a Border. Its items follow PickerItemSource, which may change later;
/// PickerSelectedIndex binds two ways; PickerSelectedIndexChangedCommand runs with the index the
/// user picks, not with one set in code.
/// </summary>
public class PickerWithBorder : BorderedView
{
    /// <summary>
    /// Fires only on a real change of value; the new index reaches the picker through Select, so it
    /// counts as set from code.
    /// </summary>
    public static readonly BindableProperty PickerSelectedIndexProperty = BindableProperty.Create(nameof(PickerSelectedIndex), typeof(int), typeof(PickerWithBorder), -1, BindingMode.TwoWay,
        propertyChanged: (picker, oldValue, newValue) => ((PickerWithBorder)picker).Select((int)newValue));
    public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create(nameof(PickerItemSource), typeof(IList), typeof(PickerWithBorder),
        propertyChanged: (picker, oldValue, newValue) => ((PickerWithBorder)picker).FollowItems(oldValue as INotifyCollectionChanged, newValue as INotifyCollectionChanged));
    public static readonly BindableProperty PickerSelectedIndexChangedCommandProperty = BindableProperty.Create(nameof(PickerSelectedIndexChangedCommand), typeof(ICommand), typeof(PickerWithBorder));

    public PickerWithBorder()
    {
        Picker = new Picker();
        Picker.SelectedIndexChanged += (sender, e) =>
        {
            if (_reloading)
            {
                return;
            }
            // Read before the write below. With 3 items and a code-set index of 5, the picker
            // falls to -1. Writing -1 back re-enters Select, which clears _selecting, so a later
            // read would count this as a user pick.
            bool picked = !_selecting;
            PickerSelectedIndex = Picker.SelectedIndex;
            if (picked)
            {
                PickerSelectedIndexChangedCommand?.Execute(Picker.SelectedIndex);
            }
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        };
        ShowInBorder(Picker);
    }

    private bool _reloading, _selecting;

    /// <summary>
    /// Raised when the chosen item changes, but not while the items are being replaced.
    /// </summary>
    public event EventHandler SelectedIndexChanged;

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

    private void FollowItems(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
    {
        if (oldItems != null)
        {
            oldItems.CollectionChanged -= OnItemsChanged;
        }
        if (newItems != null)
        {
            newItems.CollectionChanged += OnItemsChanged;
        }
        // Loads the items at once, so a plain list that raises no CollectionChanged is still
        // shown, though only as it is now.
        OnItemsChanged(this, null);
    }

    /// <summary>
    /// Copies the items into the picker and keeps the chosen index where it still exists.
    /// </summary>
    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Saved before clearing; since _reloading silences the handler, the bound index is not
        // overwritten while the list is empty.
        int index = PickerSelectedIndex;
        _reloading = true;
        Picker.Items.Clear();
        foreach (var item in PickerItemSource ?? Array.Empty<object>())
        {
            Picker.Items.Add(item?.ToString());
        }
        Select(index);
        _reloading = false;
    }

    private void Select(int index)
    {
        _selecting = true;
        // An index past the last item, such as 4 with 4 items, becomes -1, meaning nothing is
        // chosen.
        Picker.SelectedIndex = index < Picker.Items.Count ? index : -1;
        _selecting = false;
    }
}
