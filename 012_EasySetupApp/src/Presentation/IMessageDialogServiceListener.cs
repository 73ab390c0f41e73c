/*
 * Callback that tells a listener which button was chosen in a message dialog.
 */
namespace EasySetup.App.Presentation
{
    public interface IMessageDialogServiceListener
    {
        void MessageDialogButtonSelected(MessageDialogService dialogService, MessageDialogButton button);
    }
}
