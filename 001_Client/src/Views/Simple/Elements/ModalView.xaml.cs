/*
 * Wraps a given user control in the modal frame defined in XAML, setting it as the presenter's
 * content only after InitializeComponent has created that presenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyviNor.Client.Utils.Modal;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for ModalView.xaml
    /// </summary>
    public partial class ModalView : UserControl
    {
        public ModalView(UserControl userControl)
        {
            InitializeComponent();
            ModalViewContentPresenter.Content = userControl;
        }
    }
}
