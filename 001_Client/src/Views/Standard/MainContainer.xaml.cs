/*
 * Hosts the main tab control and an onboarding overlay on top of it, and steps through the
 * onboarding pages in response to ChangeOnboardingViewMessage. The constructor selects a tab,
 * registers for that message and, based on the ShowOnboarding setting, either starts or dismisses
 * the overlay. Indicator, Next and Back clicks never change the page directly; they send a message
 * through the default Messenger, and ChangeOnboardingViewHandler updates _currentOnBoardingView,
 * the page, the indicator and the buttons. Next and Back read that shared field to pick the
 * neighbouring enum value, and finishing or skipping writes ShowOnboarding = false so later
 * instances start dismissed.
 */
using CyviNor.Client.Messages;
using CyviNor.Client.Utils.Modal;
using System;
using GalaSoft.MvvmLight.Ioc;
using System.ComponentModel;
using CyviNor.Client.Views.Standard.Elements.Onboarding;
using CyviNor.Client.Annotations;
using System.Windows.Controls;
using System.Windows;
using CyviNor.Client.Services;
using CyviNor.Client.Views.Standard.Pages;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace CyviNor.Client.Views.Standard
{
  /// <summary>
  /// Interaction logic for MainContainer.xaml. Holds the tabbed navigation and the onboarding overlay.
  /// </summary>
  public partial class MainContainer : UserControl, INotifyPropertyChanged
  {
    private bool _isOnboardingShowing;
    /// <summary>
    /// The step last received by ChangeOnboardingViewHandler; Next and Back compute their target
    /// from it, and Next ends onboarding when it is WELCOME.
    /// </summary>
    private ChangeOnboardingViewType _currentOnBoardingView;
    /// <summary>
    /// Resolved from SimpleIoc in the constructor; its ShowOnboarding flag decides whether
    /// onboarding starts, and it is cleared when the user finishes or skips.
    /// </summary>
    private ISettingsProviderService _settingsProviderService;

    public bool IsOnboardingShowing
    {
      get { return _isOnboardingShowing; }
      set
      {
        // Equal values return early, so no PropertyChanged is raised for an assignment that
        // changes nothing.
        if (_isOnboardingShowing == value) return;
        _isOnboardingShowing = value;
        OnPropertyChanged("IsOnboardingShowing");
      }
    }


    /// <summary>
    /// Re-enables Next and Back 300 ms after either is clicked, so a quick double click cannot move
    /// two steps.
    /// </summary>
    private DispatcherTimer PreviousNextButtonsDispatcherTimer;

    /// <summary>
    /// Read when onboarding finishes: if true, Next switches the main view model to the simple
    /// view.
    /// </summary>
    public static bool SimpleMode = false;


    /// <summary>
    /// Constructor. Selects the requested tab and shows the onboarding if it is still pending.
    /// </summary>
    /// <param name="page">The page to select on start</param>
    public MainContainer(PageType page = PageType.QUICK_CONNECT)
    {
      // The Tick handler restores the buttons and stops the timer, which makes it a one-shot wait
      // per click.
      PreviousNextButtonsDispatcherTimer = new DispatcherTimer();
      PreviousNextButtonsDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
      PreviousNextButtonsDispatcherTimer.Tick += PreviousNextButtonsEnableDispatchTimerTick;

      InitializeComponent();

      _settingsProviderService = SimpleIoc.Default.GetInstance<ISettingsProviderService>();

      // Any page other than SETTINGS, including unlisted values, falls to the quick connect tab.
      switch (page)
      {
        case PageType.QUICK_CONNECT:
        default:
          NavControl.SelectedItem = TabItemQuickConnect;
          break;
        case PageType.SETTINGS:
          NavControl.SelectedItem = TabItemSettings;
          break;
      }

      ModalPresenter.DismissCurrentModal();
      // Must be registered before any click arrives, since indicator, Next and Back clicks only
      // send messages and rely on this handler to act.
      Messenger.Default.Register<ChangeOnboardingViewMessage>(this, ChangeOnboardingViewHandler);

      // When onboarding starts here, only StartOnBoarding runs, so the buttons and indicators keep
      // their XAML state until the first message arrives.
      if (_settingsProviderService.ShowOnboarding)
      {
        StartOnBoarding();
      }
      else
      {
        DismissOnboarding();
      }
    }

    /// <summary>
    /// Shows a new start page and makes the overlay visible; it leaves buttons and indicators
    /// alone, which the START branch of the handler sets itself.
    /// </summary>
    public void StartOnBoarding()
    {
      OnBoardingTransitionControl.ShowPage(new OnboardingStart());
      OnBoardingContainerBorder.Visibility = Visibility.Visible;
      IsOnboardingShowing = true;
    }

    /// <summary>
    /// Swaps in an empty page, hides all three buttons and collapses the overlay so it takes no
    /// space; ShowOnboarding is left for callers to persist.
    /// </summary>
    public void DismissOnboarding()
    {
      OnBoardingTransitionControl.ShowPage(new OnboardingEmpty());
      BackButton.Visibility = Visibility.Hidden;
      NextButton.Visibility = Visibility.Hidden;
      SkipButton.Visibility = Visibility.Hidden;
      OnBoardingContainerBorder.Visibility = Visibility.Collapsed;
      IsOnboardingShowing = false;
    }

    /// <summary>
    /// Each branch sets the step's indicator, Next's caption and the visibility of Back, Next and
    /// Skip before showing a freshly created page; Back is hidden only on START, and Skip only on
    /// WELCOME, where Next reads as done.
    /// </summary>
    public void ChangeOnboardingViewHandler(ChangeOnboardingViewMessage message)
    {
      // Stored before the switch, so Next and Back use the new step even when it is NONE.
      _currentOnBoardingView = message.OnboardingView;


      switch (message.OnboardingView)
      {
        case ChangeOnboardingViewType.START:
          IndicatorStart.IsChecked = true;
          NextButton.Content = CyviNor.Client.Resources.Strings.ONBOARDING_BUTTON_TUTORIAL;
          NextButton.Visibility = Visibility.Visible;
          SkipButton.Visibility = Visibility.Visible;
          BackButton.Visibility = Visibility.Hidden;
          StartOnBoarding();
          break;
        case ChangeOnboardingViewType.QUICK_CONNECT:
          IndicatorQuickConnect.IsChecked = true;
          BackButton.Visibility = Visibility.Visible;
          NextButton.Visibility = Visibility.Visible;
          SkipButton.Visibility = Visibility.Visible;
          NextButton.Content = CyviNor.Client.Resources.Strings.ONBOARDING_BUTTON_NEXT;
          OnBoardingTransitionControl.ShowPage(new OnboardingQuckConnect());
          break;
        case ChangeOnboardingViewType.SWITCH:
          IndicatorSwitch.IsChecked = true;
          NextButton.Content = CyviNor.Client.Resources.Strings.ONBOARDING_BUTTON_NEXT;
          BackButton.Visibility = Visibility.Visible;
          NextButton.Visibility = Visibility.Visible;
          SkipButton.Visibility = Visibility.Visible;
          OnBoardingTransitionControl.ShowPage(new OnboardingSwitch());
          break;
        case ChangeOnboardingViewType.VIEW:
          IndicatorView.IsChecked = true;
          NextButton.Content = CyviNor.Client.Resources.Strings.ONBOARDING_BUTTON_NEXT;
          BackButton.Visibility = Visibility.Visible;
          NextButton.Visibility = Visibility.Visible;
          SkipButton.Visibility = Visibility.Visible;
          OnBoardingTransitionControl.ShowPage(new OnboardingView());
          break;
        case ChangeOnboardingViewType.WELCOME:
          IndicatorWelcome.IsChecked = true;
          NextButton.Content = CyviNor.Client.Resources.Strings.ONBOARDING_BUTTON_DONE;
          BackButton.Visibility = Visibility.Visible;
          SkipButton.Visibility = Visibility.Hidden;
          NextButton.Visibility = Visibility.Visible;
          OnBoardingTransitionControl.ShowPage(new OnboardingWelcome());
          break;
        case ChangeOnboardingViewType.NONE:
          DismissOnboarding();
          break;
        // Any other value resets the step to START and shows the start page without touching
        // indicators or buttons.
        default:
          _currentOnBoardingView = ChangeOnboardingViewType.START;
          OnBoardingTransitionControl.ShowPage(new OnboardingStart());
          break;
      }
    }

    /// <summary>
    /// Maps each indicator to its step and sends the message, so clicking an indicator takes the
    /// same path as Next and Back; a sender matching none does nothing.
    /// </summary>
    private void IndicatorRadioButton_OnClick(object sender, EventArgs e)
    {
      if (sender == IndicatorStart)
      {
        Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.START));
      }
      else if (sender == IndicatorQuickConnect)
      {
        Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.QUICK_CONNECT));
      }
      else if (sender == IndicatorSwitch)
      {
        Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.SWITCH));
      }
      else if (sender == IndicatorView)
      {
        Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.VIEW));
      }
      else if (sender == IndicatorWelcome)
      {
        Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.WELCOME));
      }
    }

    /// <summary>
    /// Disables both buttons until the timer ticks; on WELCOME it ends onboarding and persists
    /// that, otherwise it sends the next step.
    /// </summary>
    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
      PreviousNextButtonsDispatcherTimer.Start();
      NextButton.IsEnabled = false;
      BackButton.IsEnabled = false;
      if (_currentOnBoardingView == ChangeOnboardingViewType.WELCOME)
      {
        //hide on boarding
        DismissOnboarding();
        _settingsProviderService.ShowOnboarding = false;

        // Simple mode assumes DataContext is a ViewModel.ViewModelLocator; any other type makes
        // the cast throw InvalidCastException.
        if (SimpleMode)
        {
          // launch simple
          var vml = (ViewModel.ViewModelLocator)DataContext;
          vml.MainViewModel.SwitchToSimpleCommand.Execute(null);
        }
      }
      else
      {
        // Enum.GetValues returns the members sorted by numeric value, so First picks the smallest
        // value above the current step, e.g. the member numerically following QUICK_CONNECT.
        var nextPageType = Enum.GetValues(typeof(ChangeOnboardingViewType)).Cast<ChangeOnboardingViewType>().First(a => a > _currentOnBoardingView);
        Messenger.Default.Send(new ChangeOnboardingViewMessage((nextPageType)));
      }
    }

    /// <summary>
    /// Stops itself after restoring both buttons, so the next click starts a fresh 300 ms wait.
    /// </summary>
    private void PreviousNextButtonsEnableDispatchTimerTick(object sender, EventArgs e)
    {
      NextButton.IsEnabled = true;
      BackButton.IsEnabled = true;
      PreviousNextButtonsDispatcherTimer.Stop();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
      PreviousNextButtonsDispatcherTimer.Start();
      NextButton.IsEnabled = false;
      BackButton.IsEnabled = false;
      // Mirrors Next: Last over the value-sorted members picks the largest value below the current
      // step.
      var previousPageType = Enum.GetValues(typeof(ChangeOnboardingViewType)).Cast<ChangeOnboardingViewType>().Last(a => a < _currentOnBoardingView);
      Messenger.Default.Send(new ChangeOnboardingViewMessage((previousPageType)));
    }

    /// <summary>
    /// Ends onboarding from any step and clears ShowOnboarding, so later instances call
    /// DismissOnboarding; unlike finishing on WELCOME, it never switches to simple mode.
    /// </summary>
    private void SkipButton_Click(object sender, RoutedEventArgs e)
    {
      DismissOnboarding();
      _settingsProviderService.ShowOnboarding = false;
    }

    /// <summary>
    /// Opens a link taken from the string resources through ProcessExtensions.LaunchUrl; the
    /// Twitter handler below works the same way.
    /// </summary>
    private void Facebook_Click(object sender, RoutedEventArgs e)
    {
      CyviNor.Client.Utils.ProcessExtensions.LaunchUrl(Client.Resources.Strings.SOCIAL_FACEBOOK_URL);
    }

    private void Twitter_Click(object sender, RoutedEventArgs e)
    {
      CyviNor.Client.Utils.ProcessExtensions.LaunchUrl(Client.Resources.Strings.SOCIAL_TWITTER_URL);
    }
    #region Push an update to the View


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Called when a property is changed through the MVVM model
    /// </summary>
    /// <param name="propertyName"></param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // CallerMemberName fills propertyName when a caller omits it; the null-conditional call
      // skips raising when no handler is attached.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
