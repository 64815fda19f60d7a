using System.Windows.Input;

namespace CheetahPrintUtility.ViewModels;

/// <summary>
/// A message the user closes with OK, or, with HasEntry, a question answered in a text field
/// (null when cancelled).
/// </summary>
public class MessagePopupViewModel : ViewModel
{
    private string _message, _text;
    private bool _hasEntry;

    public MessagePopupViewModel()
    {
        OkCommand = new Command(() => Finish(HasEntry ? Text ?? string.Empty : string.Empty));
        CancelCommand = new Command(() => Finish(null));
    }

    public string Message { get => _message; set => SetProperty(ref _message, value); }
    public bool HasEntry { get => _hasEntry; set => SetProperty(ref _hasEntry, value); }
    public string Text { get => _text; set => SetProperty(ref _text, value); }
    public ICommand OkCommand { get; }
    public ICommand CancelCommand { get; }
    public TaskCompletionSource<string> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Func<Task> Close { get; set; }

    private async void Finish(string answer)
    {
        if (Close != null)
        {
            await Close();
        }
        Result.TrySetResult(answer);
    }
}
