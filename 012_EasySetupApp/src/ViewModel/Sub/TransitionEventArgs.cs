/*
 * Carries the button type for a screen move raised without user input through
 * TransitionWithoutUserOperationEvent.
 */
using EasySetup.App.ViewModel.DispObj;
using System;

namespace EasySetup.App.ViewModel.Sub
{
    public class TransitionEventArgs : EventArgs
    {
        public TransitionButtonDispObj.TransitionButtonType TransitionButtonType
        {
            get; set;
        }

        public TransitionEventArgs(TransitionButtonDispObj.TransitionButtonType buttonType)
        {
            TransitionButtonType = buttonType;
        }
    }
}
