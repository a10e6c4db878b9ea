/*
 * WPF code-behind for the simple-mode main window, which swaps a root container between login and
 * main views and shows modal dialogs over it. The shared MainViewModel is taken from the SimpleIoc
 * container, and its CurrentPage is kept in step with the container on screen.
 * ChangeRootViewMessage broadcasts through the MvvmLight messenger drive later swaps. Modal views
 * are placed in a presenter and faded in or out by toggling IsModalShowing, which runs the Fade
 * storyboard.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Messages;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using CyviNor.Client.View;
using CyviNor.Client.ViewModel;
using CyviNor.Client.Views;
using CyviNor.Client.Views.Simple;
using CyviNor.Client.Views.Simple.Elements;

using WpfPageTransitions;

namespace CyviNor.Client
{
    /// <summary>
    /// Interaction logic for SimpleWindow.xaml
    /// </summary>
    public partial class SimpleWindow : Window, INotifyPropertyChanged, IMainWindow
    {
        private MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Backing field for IsModalShowing; the window starts with no modal shown.
        /// </summary>
        private bool _isModalShowing;
        public bool IsModalShowing
        {
            get { return _isModalShowing; }
            set
            {
                // Returning on an unchanged value avoids restarting the fade and raising a
                // needless change notification.
                if (_isModalShowing == value)
                    return;

                _isModalShowing = value;

                // The flag is inverted because Fade takes fadeOut: true fades the modal border in,
                // false fades it out over 200 ms.
                Fade(this.ModalContainerBorder, !value, 200);

                OnPropertyChanged();
            }
        }

        public SimpleWindow()
        {
            InitializeComponent();

            MainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();

            // Set login container view as the root container view
            RootContenTransitionControl.CurrentPage = new LoginContainer();

            // Messenger listener for changing root View

            Messenger.Default.Register<ChangeRootViewMessage>(this, ChangeRootViewHandler);
        }

        public SimpleWindow(PageType currentPage)
        {
            InitializeComponent();

            MainViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
            // The view model's page is set first, so it matches the container chosen below.
            MainViewModel.CurrentPage = currentPage;

            // Only NONE and QUICK_CONNECT are told apart; every other page type opens the login
            // container.
            switch (currentPage)
            {
                case PageType.NONE:
                    RootContenTransitionControl.CurrentPage = new LoginContainer();
                    break;
                case PageType.QUICK_CONNECT:
                    RootContenTransitionControl.CurrentPage = new MainContainer();
                    break;
                default:
                    RootContenTransitionControl.CurrentPage = new LoginContainer();
                    break;
            }


            // Messenger listener for changing root View

            Messenger.Default.Register<ChangeRootViewMessage>(this, ChangeRootViewHandler);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Closing goes ahead only if the view model agrees; DataContext must be a
            // ViewModelLocator for this cast to work.
            if (! ((ViewModelLocator)this.DataContext).MainViewModel.ShouldCloseMainWindow(this))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Facebook icon button click handler
        /// </summary>
        /// <param name="sender"> sender object </param>
        /// <param name="e"> RoutedEventArgs </param>
        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            CyviNor.Client.Utils.ProcessExtensions.LaunchUrl(Strings.SOCIAL_FACEBOOK_URL);
        }

        /// <summary>
        /// Twitter icon button click handler
        /// </summary>
        /// <param name="sender"> sender object </param>
        /// <param name="e"> RoutedEventArgs </param>
        private void Twitter_Click(object sender, RoutedEventArgs e)
        {
            CyviNor.Client.Utils.ProcessExtensions.LaunchUrl(Strings.SOCIAL_TWITTER_URL);
        }

        /// <summary>
        /// Handler routine for ChangeRootView Messages
        /// </summary>
        /// <param name="message"> ChangeRootViewMessage message </param>
        public void ChangeRootViewHandler(ChangeRootViewMessage message)
        {
            UserControl contentToDisplay;

            // CurrentPage is updated together with the new container so both agree; an unknown
            // view type falls back to login.
            switch (message.RootView)
            {
                case ChangeRootViewType.LOGIN_CONTAINER:
                    MainViewModel.CurrentPage = PageType.LOGIN;
                    contentToDisplay = new LoginContainer();        
                    break;
                case ChangeRootViewType.MAIN_CONTAINER:
                    MainViewModel.CurrentPage = PageType.QUICK_CONNECT; 
                    contentToDisplay = new MainContainer();
                    break;
                default:
                    MainViewModel.CurrentPage = PageType.LOGIN;
                    contentToDisplay = new LoginContainer();
                    break;
            }

            // Unlike the constructors, which assign CurrentPage directly, ShowPage switches the
            // content through the page transition control.
            RootContenTransitionControl.ShowPage(contentToDisplay);          
        }

        public void DisplayModalView(UserControl modalControlView)
        {
            // The content is set before the flag so the new view is already in place when the
            // fade-in starts.
            this.ModalViewPresenter.Content = modalControlView;
            this.IsModalShowing = true;
        }

        public void DismissModalView()
        {
            // Only the fade-out runs here; the presenter keeps its last content until the next
            // DisplayModalView.
            this.IsModalShowing = false;
        }

        #region Element Factories

        /// <summary>
        /// Each factory builds a new dialog on every call.
        /// </summary>
        public UserControl GetProgressSpinnerView()
        {
            return new ProgressSpinner();
        }

        public UserControl GetCloseWindowDialogView()
        {
            return new CloseWindowDialog();
        }

        public UserControl GetVpnErrorView()
        {
            return new VpnErrorDialog();
        }

        public Taskbar GetTaskbarView()
        {
            // Returns the window's own taskbar element rather than a new instance.
            return this.Taskbar;
        }


        public UserControl GetServerMaintenanceSoonDialogView()
        {
            return new ServerMaintenanceSoonDialog();
        }

        public UserControl GetModalView(UserControl userControl)
        {
            return new ModalView(userControl);
        }

        public UserControl GetTapInstallDialogView()
        {
            return new TapInstallDialog();
        }

        public UserControl GetHighCapacityDialogView()
        {
            return new HighCapacityDialog();
        }

        public UserControl GetLogoutWarningDialogView()
        {
            // No logout warning view exists in this window, so callers receive null.
            return null;
        }

        #endregion

        /// <summary>
        /// Animates the border's opacity between 0 and 1; with fadeOut true and 200 ms, opacity
        /// runs from 1 to 0 under quadratic easing and the border is then collapsed.
        /// </summary>
        public void Fade(Border c, bool fadeOut, int fadeMs = 200)
        {
            // A border that is already collapsed needs no fade-out.
            if (fadeOut && c.Visibility == Visibility.Collapsed)
                return;

            // Hit testing stays on during either animation and is turned off only after a fade-out
            // ends.
            c.IsHitTestVisible = true;

            var startDoubleAnimation = new DoubleAnimation
            {
                To = fadeOut ? 0 : 1,
                From = fadeOut ? 1 : 0,
                Duration = TimeSpan.FromMilliseconds(fadeMs),
                EasingFunction = new QuadraticEase()
            };

            // Create storyboard and set initial fade values.
            var storyBoard = new Storyboard { Children = { startDoubleAnimation } };
            // The start opacity is set explicitly so the first frame matches the animation's From
            // value.
            c.Opacity = fadeOut ? 1 : 0;
            // The border must be visible for a fade-in to show, and stays visible during a
            // fade-out until it completes.
            c.Visibility = Visibility.Visible;
            Storyboard.SetTarget(storyBoard, c);
            Storyboard.SetTargetProperty(storyBoard,
                new PropertyPath(OpacityProperty));
            storyBoard.Completed += (sender, e) =>
            {
                // After a fade-in the border is left visible and clickable.
                if (fadeOut)
                {
                    c.Visibility = Visibility.Collapsed;
                    c.IsHitTestVisible = false;
                }
            };
            storyBoard.Begin();
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised; CallerMemberName
            // supplies the calling property's name, such as IsModalShowing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
