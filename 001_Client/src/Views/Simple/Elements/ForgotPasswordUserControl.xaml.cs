/*
 * Shows a modal asking the user about a forgotten password: the yes command passes a fixed link to
 * ProcessExtensions.LaunchUrl and then closes the modal, while the no command only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for ForgotPasswordUserControl.xaml
    /// </summary>
    public partial class ForgotPasswordUserControl : UserControl
    {
        private RelayCommand _YesCommand;
        private RelayCommand _NoCommand;

        public ForgotPasswordUserControl()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach YesCommand and NoCommand without a separate
            // view model.
            DataContext = this;
        }

        /// <summary>
        /// Created on first read and cached in the backing field, so every binding gets the same
        /// command instance.
        /// </summary>
        public RelayCommand YesCommand => _YesCommand ?? (_YesCommand = new RelayCommand(() =>
                                                 {
                                                     ProcessExtensions.LaunchUrl("https://my.cyvinor.com/");
                                                     ModalPresenter.DismissCurrentModal();
                                                 }));


        public RelayCommand NoCommand => _NoCommand ?? (_NoCommand = new RelayCommand(() =>
        {
            ModalPresenter.DismissCurrentModal();
        }));
    }
}
