using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Hardcodet.Wpf.TaskbarNotification;
using CyviNor.Client.Messages;
using CyviNor.Client.Resources;

namespace CyviNor.Client.View
{
    /// <summary>
    /// Interaction logic for Taskbar.xaml: the tray icon of the main window.
    /// </summary>
    public partial class Taskbar : UserControl
    {
        public Taskbar()
        {
            InitializeComponent();

            // Messages for the user (connected/disconnected, high load, maintenance) show as balloon tips.
            Messenger.Default.Register<NotifyUserMessage>(this, message =>
                Dispatcher.BeginInvoke(new Action(() =>
                    TaskbarIcon.ShowBalloonTip(Strings.BRAND_NAME, message.Message, BalloonIcon.Info))));
        }

        private void ShowWindow_Click(object sender, RoutedEventArgs e)
        {
            var window = Application.Current?.MainWindow;
            if (window == null)
            {
                return;
            }

            // Show brings back a window hidden to the tray, Normal undoes minimizing, and Activate
            // brings it to the front.
            window.Show();
            window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }
}
