using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.Views;
using CyviNor.Client.Views.Standard.Elements;

namespace CyviNor.Client.Utils.Modal
{
    /// <summary>
    /// Presents and dismisses the modal views of the current main window (Standard or Simple).
    /// </summary>
    public static class ModalPresenter
    {
        /// <summary>
        /// Null when there is no application or the main window is not an IMainWindow. Every member
        /// then does nothing or falls back.
        /// </summary>
        private static IMainWindow MainWindow => Application.Current?.MainWindow as IMainWindow;

        /// <summary>
        /// Gets whether the main window currently shows a modal view.
        /// </summary>
        public static bool IsModalShowing => MainWindow?.IsModalShowing ?? false;

        /// <summary>
        /// Shows the progress spinner of the main window with the given text.
        /// </summary>
        public static void PresentProgressModal(string text)
        {
            // The text is set first, so the spinner never appears with a previous text. It is set
            // even when there is no window to show it.
            UpdateProgressModalStatusText(text);

            var mainWindow = MainWindow;
            mainWindow?.DisplayModalView(mainWindow.GetModalView(mainWindow.GetProgressSpinnerView()));
        }

        /// <summary>
        /// Changes the text of the progress spinner.
        /// </summary>
        public static void UpdateProgressModalStatusText(string text)
        {
            // There is one shared spinner view model, so this changes the text of whichever
            // spinner is showing.
            SimpleIoc.Default.GetInstance<ProgressSpinnerViewModel>().ProgressText = text;
        }

        /// <summary>
        /// Dismisses the modal view the main window shows.
        /// </summary>
        public static void DismissCurrentModal()
        {
            MainWindow?.DismissModalView();
        }

        /// <summary>
        /// Gets the connect dialog of the main window's mode, inside its modal view.
        /// </summary>
        public static UserControl GetConnectDialog()
        {
            // Without a main window, the bare dialog is returned instead of one wrapped in a modal
            // view.
            var connectDialog = ModalView.GetConnectDialog();
            return MainWindow?.GetModalView(connectDialog) ?? connectDialog;
        }
    }
}
