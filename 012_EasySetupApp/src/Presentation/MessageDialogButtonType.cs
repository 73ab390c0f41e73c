/*
 * Kinds of message dialog buttons: a normal one or an execution one.
 */
namespace EasySetup.App.Presentation
{
    public enum MessageDialogButtonType
    {
        Normal,
        Execution,
    }
}
