// Thin adapter for Hardcodet NotifyIcon for WPF's Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (the tray icon), over
// H.NotifyIcon.Wpf's TaskbarIcon: IconSource, ToolTipText and ContextMenu come from it; the icon is created as soon as
// the view is built (as Hardcodet does), and ShowBalloonTip shows its notification.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public TaskbarIcon()
        {
            ForceCreate(false);
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
