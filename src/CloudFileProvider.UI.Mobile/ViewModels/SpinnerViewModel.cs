namespace CloudFileProvider.UI.Mobile.ViewModels;
/// <summary>
/// Spinner view model.
/// </summary>
public class SpinnerViewModel : BindableObject
{
    /// <summary>
    /// Close function.
    /// </summary>
    public static readonly BindableProperty CloseFuncProperty = BindableProperty.Create(
        nameof(CloseFunc), typeof(Func<Task>), typeof(SpinnerViewModel), default(Func<Task>), BindingMode.TwoWay);
    /// <summary>
    /// Close function.
    /// </summary>
    public Func<Task>? CloseFunc
    {
        // Reads the bindable store, so a null or unset value comes back as null.
        get => (Func<Task>)GetValue(CloseFuncProperty);
        set => SetValue(CloseFuncProperty, value);
    }

    /// <summary>
    /// Text Property.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(SpinnerViewModel), default(string), BindingMode.TwoWay);
    /// <summary>
    /// Text.
    /// </summary>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Close spinner.
    /// </summary>
    /// <returns>Task.</returns>
    public Task Close()
    {
        // Before the view has set CloseFunc, closing does nothing and returns a completed task.
        return CloseFunc != null ? CloseFunc.Invoke() : Task.CompletedTask;
    }

    /// <summary>
    /// Current count of calls to show the spinner.
    /// </summary>
    public int Count { get; set; } = 1;
}
