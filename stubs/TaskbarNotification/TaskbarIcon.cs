// Plain stand-in for Hardcodet NotifyIcon for WPF's Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (the tray icon): it holds
// the icon, tooltip and context menu a tray view binds, but puts nothing in the notification area and shows no balloon tip.
using System.Windows;
using System.Windows.Media;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TaskbarIcon));

        public ImageSource IconSource { get => (ImageSource)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }

        public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
        }
    }
}
