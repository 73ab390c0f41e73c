/*
 * Collects an IPv4 address in four separate text fields and passes it to the dialog service's
 * listener. Each field setter accepts only empty text or a decimal number from 0 to 255, then
 * re-evaluates OK. OK stays disabled until all four fields are non-empty. When run, OK joins the
 * numbers and hands the parsed address to the listener, while Cancel only notifies it.
 */
using EasySetup.App.Presentation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace EasySetup.App.ViewModel.Dialog
{
    public class InputIPAddressDialogViewModel : ViewModelBase
    {
        InputIPAddressDialogService dialogService;

        string inputField1;
        string inputField2;
        string inputField3;
        string inputField4;

        public string InputField1
        {
            set
            {
                // A rejected value is dropped and the field keeps its previous text, with no
                // change notification.
                if (inputField1 != value &&
                    this.IsAvaiableInputText(value))
                {
                    inputField1 = value;
                    this.RaisePropertyChanged(() => InputField1);
                    // Every accepted change re-checks whether OK may run, since its condition
                    // reads all four fields.
                    this.OkCommand.RaiseCanExecuteChanged();
                }
            }

            get
            {
                return inputField1;
            }
        }

        public string InputField2
        {
            set
            {
                if (inputField2 != value &&
                    this.IsAvaiableInputText(value))
                {
                    inputField2 = value;
                    this.RaisePropertyChanged(() => InputField2);
                    this.OkCommand.RaiseCanExecuteChanged();
                }
            }

            get { return inputField2; }
        }

        public string InputField3
        {
            set
            {
                if (inputField3 != value &&
                    this.IsAvaiableInputText(value))
                {
                    inputField3 = value;
                    this.RaisePropertyChanged(() => InputField3);
                    this.OkCommand.RaiseCanExecuteChanged();
                }
            }

            get { return inputField3; }
        }

        public string InputField4
        {
            set
            {
                if (inputField4 != value &&
                    this.IsAvaiableInputText(value))
                {
                    inputField4 = value;
                    this.RaisePropertyChanged(() => InputField4);
                    this.OkCommand.RaiseCanExecuteChanged();
                }
            }

            get { return inputField4; }
        }

        private RelayCommand okCommand;
        public RelayCommand OkCommand
        {
            get 
            {
                return okCommand ?? (okCommand = new RelayCommand(
                    async () =>
                    {
                        IPAddress ipAddress;
                        // Only a parsed address is passed on; if parsing fails, OK does nothing.
                        if(IPAddress.TryParse(GetInputIPAddressString(), out ipAddress))
                        {
                            var listener = this.dialogService.GetListener();
                            // The listener's handler is awaited, so its work finishes before the
                            // command's async body ends.
                            await listener.InputIPAddressCompleted(this.dialogService, ipAddress);
                        }
                    },
                    () =>
                    {
                       // Non-empty fields already hold valid 0–255 numbers, because the setters
                       // reject anything else.
                       return !string.IsNullOrEmpty(InputField1)
                               && !string.IsNullOrEmpty(InputField2)
                               && !string.IsNullOrEmpty(InputField3)
                               && !string.IsNullOrEmpty(InputField4);
                    }));
            }
        }

        private RelayCommand cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(
                    () =>
                    {
                        var listener = this.dialogService.GetListener();
                        listener.InputIPAddressCanceled(this.dialogService);
                    }));
            }
        }

        public InputIPAddressDialogViewModel(InputIPAddressDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        bool IsAvaiableInputText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Empty or null is allowed so the user can clear a field; the OK condition then
                // disables the command.
                return true;
            }

            // Only the characters 0 to 9 match, so signs and spaces inside the text are rejected
            // before parsing.
            Regex r = new Regex("^[0-9]+$");

            // For example, "255" passes, "256" fails the range check and "0010" fails the
            // three-character limit.
            if (r.IsMatch(value) &&
                value.Length <= 3)
            {
                int inputValue;
                if (int.TryParse(value, out inputValue))
                {
                    if (0 <= inputValue && inputValue <= 255)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        string GetInputIPAddressString()
        {
            return int.Parse(InputField1).ToString() + "." + int.Parse(InputField2).ToString() + "." + int.Parse(InputField3).ToString() + "." + int.Parse(InputField4).ToString();
        }
    }
}
