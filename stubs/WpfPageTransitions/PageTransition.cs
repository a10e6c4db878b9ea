// Stand-in for the "Simple WPF Page Transitions" control (WpfPageTransitions.PageTransition): shows the page it is given, without animation.
using System.Windows.Controls;

namespace WpfPageTransitions
{
    public class PageTransition : UserControl
    {
        public UserControl CurrentPage
        {
            get => Content as UserControl;
            set => Content = value;
        }

        public void ShowPage(UserControl newPage)
        {
            CurrentPage = newPage;
        }
    }
}
