/*
 * Main container view whose constructor builds its XAML content and then calls
 * ModalPresenter.DismissCurrentModal.
 */
using System.Windows;
using System.Windows.Controls;
using CyviNor.Client.Utils.Modal;

namespace CyviNor.Client.Views.Simple
{
    /// <summary>
    /// Interaction logic for MainContainer.xaml
    /// </summary>
    public partial class MainContainer : UserControl
    {
        public MainContainer()
        {
            InitializeComponent();
            ModalPresenter.DismissCurrentModal();
        }
    }
}
