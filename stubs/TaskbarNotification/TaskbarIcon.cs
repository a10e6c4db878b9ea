// Plain stand-in for Hardcodet NotifyIcon for WPF's Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (the tray icon): it holds
// the icon, tooltip, context menu, commands and last balloon tip a tray view binds, but puts nothing in the notification area.
using System;
using System.Windows;
using System.Windows.Input;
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

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TaskbarIcon));
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(nameof(DoubleClickCommand), typeof(ICommand), typeof(TaskbarIcon));
        public static readonly DependencyProperty DoubleClickCommandParameterProperty = DependencyProperty.Register(nameof(DoubleClickCommandParameter), typeof(object), typeof(TaskbarIcon));
        public static readonly DependencyProperty LeftClickCommandProperty = DependencyProperty.Register(nameof(LeftClickCommand), typeof(ICommand), typeof(TaskbarIcon));

        public ImageSource IconSource { get => (ImageSource)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }

        public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }

        public ICommand DoubleClickCommand { get => (ICommand)GetValue(DoubleClickCommandProperty); set => SetValue(DoubleClickCommandProperty, value); }

        public object DoubleClickCommandParameter { get => GetValue(DoubleClickCommandParameterProperty); set => SetValue(DoubleClickCommandParameterProperty, value); }

        public ICommand LeftClickCommand { get => (ICommand)GetValue(LeftClickCommandProperty); set => SetValue(LeftClickCommandProperty, value); }

        public string BalloonTitle { get; private set; }

        public string BalloonText { get; private set; }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            BalloonTitle = title;
            BalloonText = message;
        }

        public void HideBalloonTip()
        {
            BalloonTitle = null;
            BalloonText = null;
        }

        public void Dispose()
        {
            HideBalloonTip();
        }
    }
}
