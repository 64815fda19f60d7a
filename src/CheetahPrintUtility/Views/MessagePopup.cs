/*
 * Builds, in code, a modal popup bound to MessagePopupViewModel, showing a title, a message, an
 * optional masked entry, and OK and Cancel buttons. The constructor hands the popup's CloseAsync
 * to the view model, so code holding only the view model can close it. The entry and the Cancel
 * button appear only when HasEntry is true.
 */
using CheetahPrintUtility.ExtensionMethods;
using CheetahPrintUtility.ViewModels;
using CommunityToolkit.Maui.Views;

namespace CheetahPrintUtility.Views;

public class MessagePopup : Popup
{
    public MessagePopup(MessagePopupViewModel viewModel)
    {
        // Tapping outside doesn't dismiss it, so the popup stays open until the view model's Close
        // is invoked.
        CanBeDismissedByTappingOutsideOfPopup = false;
        BindingContext = viewModel;
        viewModel.Close = CloseAsync;

        var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 18 };
        title.SetBinding(Label.TextProperty, nameof(MessagePopupViewModel.Title));
        var message = new Label();
        message.SetBinding(Label.TextProperty, nameof(MessagePopupViewModel.Message));
        // The entry masks its text as a password. AutomationIds give UI tests fixed handles for
        // the entry and buttons.
        var entry = new Entry { IsPassword = true, AutomationId = "PopupEntry" };
        entry.SetBinding(Entry.TextProperty, nameof(MessagePopupViewModel.Text));
        entry.SetBinding(IsVisibleProperty, nameof(MessagePopupViewModel.HasEntry));
        var ok = new Button { AutomationId = "PopupOkButton" }.Translate("OK");
        ok.SetBinding(Button.CommandProperty, nameof(MessagePopupViewModel.OkCommand));
        var cancel = new Button { AutomationId = "PopupCancelButton" }.Translate("Cancel");
        cancel.SetBinding(Button.CommandProperty, nameof(MessagePopupViewModel.CancelCommand));
        // Cancel shares HasEntry with the entry, so a plain message offers only OK.
        cancel.SetBinding(IsVisibleProperty, nameof(MessagePopupViewModel.HasEntry));
        Content = new VerticalStackLayout { Padding = 20, Spacing = 10, BackgroundColor = Colors.White, Children = { title, message, entry, ok, cancel } };
    }
}
