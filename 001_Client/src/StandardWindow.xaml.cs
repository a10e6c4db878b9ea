/*
 * Hosts a root page inside a transition control, with a modal overlay border drawn on top of it.
 * The constructor picks the starting page from a PageType. After that, the window listens on the
 * shared messenger for ChangeRootViewMessage and swaps between the login and main containers,
 * clearing any modal each time. Modal content is shown either at once through DisplayModalView and
 * DismissModalView, or with an opacity fade through Fade, which can chain a queued control after a
 * fade-out. IsModalShowing follows both paths and raises change notification, and closing saves
 * settings and asks the main view model whether to proceed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Messages;
using GalaSoft.MvvmLight.Command;
using CyviNor.Client.ViewModel;
using CyviNor.Client.Properties;
using CyviNor.Client.Utils;
using System.Windows.Threading;

using CyviNor.Client.Views;


namespace CyviNor.Client
{
	/// <summary>
	/// Interaction logic for StandardWindow.xaml
	/// </summary>
	public partial class StandardWindow : System.Windows.Window, INotifyPropertyChanged, IMainWindow
	{
		private bool _isModalShowing = false;
		/// <summary>
		/// PropertyChanged is raised only when the value actually changes, so repeated sets from
		/// Fade and the modal methods send no extra notifications.
		/// </summary>
		public bool IsModalShowing
		{
			get
			{
				return this._isModalShowing;
			}
			set
			{
				if (this._isModalShowing != value)
				{
					this._isModalShowing = value;
					this.OnPropertyChanged("IsModalShowing");
				}
			}
		}

		private bool _animationInProgress = false;

		/// <summary>
		/// Holds a control to present once the current fade-out finishes; the completion handler in
		/// Fade consumes it and resets it to null.
		/// </summary>
		private UserControl _modalControlToShowAfterFeedback = null;

		/// <summary>
		/// Holds the storyboard of the fade now running, or null, so that a new Fade can first push
		/// the previous one to its end state.
		/// </summary>
		private Storyboard _rootBorderFader = null;

		public event PropertyChangedEventHandler PropertyChanged;

		public StandardWindow()
		{
			InitializeComponent();
			this.RootContenTransitionControl.CurrentPage = new CyviNor.Client.Views.Standard.LoginContainer();
			Messenger.Default.Register<ChangeRootViewMessage>(this, ChangeRootViewHandler);
		}

		/// <summary>
		/// QUICK_CONNECT and SETTINGS both open MainContainer on the requested page, while LOGIN
		/// and any other value open LoginContainer.
		/// </summary>
		public StandardWindow(PageType page = PageType.LOGIN)
		{
			InitializeComponent();				
			switch(page)
			{
				case PageType.QUICK_CONNECT:
					this.RootContenTransitionControl.CurrentPage = new CyviNor.Client.Views.Standard.MainContainer(page);
					break;

				case PageType.SETTINGS:
					this.RootContenTransitionControl.CurrentPage = new CyviNor.Client.Views.Standard.MainContainer(page);
					break;

				case PageType.LOGIN: default:
					this.RootContenTransitionControl.CurrentPage = new CyviNor.Client.Views.Standard.LoginContainer();
					break;
			}
			
			Messenger.Default.Register<ChangeRootViewMessage>(this, ChangeRootViewHandler);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			try 
			{
				Settings.Default.Save();
			}
			catch(Exception)
			{
			}

			// DataContext must be a ViewModelLocator, or the cast throws; the view model receives
			// this window and, by returning false, keeps it open.
			if (!((ViewModelLocator)this.DataContext).MainViewModel.ShouldCloseMainWindow(this))
				e.Cancel = true;

			base.OnClosing(e);
		}

		public void ChangeRootViewHandler(ChangeRootViewMessage message)
		{
			MainViewModel viewModel = ((ViewModelLocator)this.DataContext).MainViewModel;

			UserControl control;

			// CurrentPage on the view model is kept in step with the new root, so MAIN_CONTAINER
			// always lands on QUICK_CONNECT and unknown values fall back to login.
			switch(message.RootView)
			{
				case ChangeRootViewType.LOGIN_CONTAINER:
					viewModel.CurrentPage = PageType.LOGIN;
					control = new CyviNor.Client.Views.Standard.LoginContainer();
					break;
				case ChangeRootViewType.MAIN_CONTAINER:
					viewModel.CurrentPage = PageType.QUICK_CONNECT;
					control = new CyviNor.Client.Views.Standard.MainContainer(PageType.QUICK_CONNECT);
					break;
				default:
					viewModel.CurrentPage = PageType.LOGIN;
					control = new CyviNor.Client.Views.Standard.LoginContainer();
					break;
			}
			this.RootContenTransitionControl.ShowPage(control);
			// A modal left over from the previous root view is cleared after the switch so it does
			// not cover the new page.
			DismissModalView();
		}

		public void DisplayModalView(UserControl modalControlView)
		{		
			ModalContainerBorder.Visibility = System.Windows.Visibility.Visible;
			ModalViewPresenter.Content = modalControlView;
			IsModalShowing = true;
		}
		
		public void DismissModalView()
		{		
			ModalViewPresenter.Content = null;
			ModalContainerBorder.Visibility = System.Windows.Visibility.Collapsed;
			IsModalShowing = false;
		}

		public UserControl GetProgressSpinnerView() 
		{
			return new CyviNor.Client.Views.Standard.Elements.ProgressSpinner();
		}

		public UserControl GetCloseWindowDialogView()
		{
			return new CyviNor.Client.Views.Standard.Elements.CloseWindowDialog();
		}

		public UserControl GetTapInstallDialogView()
		{
			return new CyviNor.Client.Views.Standard.Elements.TapInstallDialog();
		}

		public UserControl GetVpnErrorView()
		{
			return new CyviNor.Client.Views.Standard.Elements.VpnErrorDialog();
		}

		public UserControl GetHighCapacityDialogView()
		{
			return new CyviNor.Client.Views.Standard.Elements.HighCapacityDialog();
		}

		public UserControl GetLogoutWarningDialogView()
		{
			return new CyviNor.Client.Views.Standard.Elements.LogoutWarningDialog();
		}

		public UserControl GetServerMaintenanceSoonDialogView()
		{
			return new CyviNor.Client.Views.Standard.Elements.ServerMaintenanceSoonDialog();
		}

		public CyviNor.Client.View.Taskbar GetTaskbarView()
		{
			return this.Taskbar;
		}

		public UserControl GetModalView(UserControl userControl)
		{
			return new CyviNor.Client.Views.Standard.Elements.ModalView(userControl);
		}

		private async void OnWindowKeyDown( 
			object sender , 
			System.Windows.Input.KeyEventArgs e)
		{
		}

		public void Fade(Border c, bool fadeOut, int fadeMs = 200)
		{
			// Any fade still running is pushed to its final value first, so two storyboards never
			// animate Opacity on the border at once.
			if (_rootBorderFader != null)
				_rootBorderFader.SkipToFill();
			_animationInProgress = true;
			// A fade-in marks the modal as showing right away, but a fade-out clears the flag only
			// in the completion handler, so IsModalShowing stays true while the border fades away.
			if (fadeOut == false)
			{
				this.IsModalShowing = true;
				c.Visibility = System.Windows.Visibility.Visible;				
			}
			
			c.IsHitTestVisible = true;
			DoubleAnimation a = new DoubleAnimation();
			
			a.To = fadeOut ? 0 : 1;
			a.From = fadeOut ? 1 : 0;
			a.Duration = System.TimeSpan.FromMilliseconds(fadeMs);
			a.EasingFunction = new QuadraticEase();
			
			Storyboard s = _rootBorderFader = new Storyboard();
			s.Children.Add(a);
			
			// The starting opacity matches From, and the border is made visible in both
			// directions, so even a collapsed border visibly animates.
			c.Opacity = fadeOut ? 1 : 0;
			c.Visibility = Visibility.Visible;			
			Storyboard.SetTarget(s, c);
			Storyboard.SetTargetProperty(s, new PropertyPath(Border.OpacityProperty));			
			s.Completed += delegate
			{
				_rootBorderFader = null;
				// The flag ends true after a fade-in and false after a fade-out.
				this.IsModalShowing = fadeOut == false;
				if (fadeOut)
				{
					c.Visibility = System.Windows.Visibility.Collapsed;
					c.IsHitTestVisible = false;
					this.ModalViewPresenter.Content = null;
					// If a control was queued, it goes into the presenter and the same border
					// fades back in over the default 200 ms, so one dialog replaces another with a
					// fade-out and then a fade-in.
					if (_modalControlToShowAfterFeedback != null)
					{
						this.ModalViewPresenter.Content = _modalControlToShowAfterFeedback;
						_modalControlToShowAfterFeedback = null;
						this.Fade(c, false);
					}
				}								
				_animationInProgress = false;
			};								
					
			s.Begin();
		}		

		/// <summary>
		/// When no name is passed, CallerMemberName supplies the name of the calling member.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		DeferredAction _resizeAction = null;

		private void OnWindowSizeChanged( 
			object sender , 
			SizeChangedEventArgs e)
		{
			// The DeferredAction is created on the first size change and reused afterwards, with
			// ResizeCallback as its action.
			if (_resizeAction == null)
				_resizeAction = DeferredAction.Create(new Action(ResizeCallback));
			
			_resizeAction.Defer(TimeSpan.FromMilliseconds(50)); // delay resize update, when user is still resizing...						
		}

		private void ResizeCallback()
		{						
			GC.Collect();
		}
	}
}
