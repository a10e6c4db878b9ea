/*
 * Window that offers an update described by an appcast item and records the user's choice. The
 * constructor shows release notes in the Browser control and binds the window to itself, so the
 * XAML can reach the three commands and the text and icon properties. Skip, Remind and Install
 * each store their outcome in NetSparkleUpdateResult, then close the window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using AppLimit.NetSparkle;
using static AppLimit.NetSparkle.Sparkle;
using GalaSoft.MvvmLight.Command;
using CyviNor.Client.Configuration;
using CyviNor.Client.Properties;
using CyviNor.Client.Resources;
using Resources = CyviNor.Client.Resources;

namespace CyviNor.Client.Views.Updater
{
	/// <summary>
	/// Interaction logic for NetSparkleUpdateDialog.xaml
	/// </summary>
	public partial class NetSparkleUpdateDialog : Window
	{
        /// <summary>
        /// Set to Remind in the constructor, so closing through Button_Click or the window frame
        /// reports Remind.
        /// </summary>
        public UpdateDialogResult NetSparkleUpdateResult { get; set; }

	    public NetSparkleUpdateDialog(NetSparkleAppCastItem appCast)
	    {
	        InitializeComponent();

            _appCast = appCast;
	        DataContext = this;
	        NetSparkleUpdateResult = UpdateDialogResult.Remind;

	        // A release notes link takes precedence over the inline Description; when both are
	        // empty the browser stays blank. A link that is not an absolute URI makes new Uri
	        // throw.
	        if (!String.IsNullOrEmpty(appCast.ReleaseNotesLink))
	        {
                Browser.Navigate(new Uri(appCast.ReleaseNotesLink));
            }
	        else if (!String.IsNullOrEmpty(appCast.Description))
	        {
	            Browser.NavigateToString(appCast.Description);
	        }
	    }


	    private void Button_Click(object sender, RoutedEventArgs e)
	    {
	        Close();
	    }

        private RelayCommand _skipCommand;
        public RelayCommand SkipCommand
        {
            // The command is created on first read and the same instance is reused afterwards.
            get { return _skipCommand ?? (_skipCommand = new RelayCommand(Skip)); }
        }

        private RelayCommand _remindCommand;
        public RelayCommand RemindCommand
        {
            get { return _remindCommand ?? (_remindCommand = new RelayCommand(Remind)); }
        }

        private RelayCommand _installCommand;
        public RelayCommand InstallCommand
        {
            get { return _installCommand ?? (_installCommand = new RelayCommand(Install)); }
        }

        public string Description
        {
            get
            {
                // Format arguments, in order: application identity, offered version, installed
                // version.
                return string.Format(Strings.UPDATE_DIALOG_DESCRIPTION, ApplicationSettings.Instance.AppIdentity, _appCast.Version, _appCast.AppVersionInstalled);
            }
        }

	    public string UpdateHeader
	    {
	        get { return String.Format(Strings.UPDATE_DIALOG_HEADER, ApplicationSettings.Instance.AppIdentity); }
	    }

        public ImageSource AppIcon
	    {
            // Read on every get, so a main window must exist when this is bound.
            get { return Application.Current.MainWindow.Icon; }
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }

        private void Skip()
        {
            // The result is stored before Close so it is already set once the window has closed.
            NetSparkleUpdateResult = UpdateDialogResult.Skip;
            Close();
        }

        private void Remind()
        {
            NetSparkleUpdateResult = UpdateDialogResult.Remind;
            Close();
        }

        private void Install()
        {
            NetSparkleUpdateResult = UpdateDialogResult.InstallUpdate;
            Close();
        }

        private readonly NetSparkleAppCastItem _appCast;
    }
}
