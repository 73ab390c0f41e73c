/*
 * Supplies three commands for a confirmation dialog: one opens the Windows printer settings page,
 * one opens a support page, and one dismisses the dialog through its service. Each command is
 * created on first access and cached in its backing field, so repeated bindings share one
 * instance.
 */
using EasySetup.App.Presentation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.Windows;

namespace EasySetup.App.ViewModel.Dialog
{
    public class IPPConfirmDialogViewModel : ViewModelBase
    {
        private IPPConfirmDialogService dialogService;
        private RelayCommand showRankingSettingsCommand;
        private RelayCommand closeCommand;
        private RelayCommand openFAQCommand;

        public IPPConfirmDialogViewModel(IPPConfirmDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        public RelayCommand ShowRankingSettingsCommand =>
            this.showRankingSettingsCommand ?? (this.showRankingSettingsCommand = new RelayCommand(() =>
            {
                try
                {
                    // UseShellExecute must be true so the ms-settings: URI is handed to the shell
                    // instead of being run as an executable path. Any failure is caught and shown
                    // in an error message box that includes the exception text, so the command
                    // does not throw to the view.
                    Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "ms-settings:printers",
                        UseShellExecute = true
                    }
                    );
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(
                        "プリンター設定を開けませんでした: " + ex.Message,
                      "エラー",
                     MessageBoxButton.OK,
                        MessageBoxImage.Hand
                    );
                }
            }));

        public RelayCommand OpenFAQCommand =>
            this.openFAQCommand ?? (this.openFAQCommand = new RelayCommand(() =>
            {
                // The link goes straight to Process.Start without the try/catch used above.
                Process.Start("https://support.example/g/d/c2f2b/group4/");
            }));

        public RelayCommand CloseCommand =>
            this.closeCommand ?? (this.closeCommand = new RelayCommand(() =>
            {
                // Closing is left entirely to the dialog service; this view model keeps no open or
                // closed state of its own.
                this.dialogService.Dismiss();
            }));
    }
}
