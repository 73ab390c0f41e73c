/*
 * Kinds of screen transition: undefined, normal, or suspended.
 */
using System.Windows;

namespace EasySetup.App.ViewModel.Sub
{
    public enum TransitionActionType
    {
        Undefined,
        Normal,
        Suspend,
    }
}
