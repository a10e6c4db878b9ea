/*
 * Registers the application's view models and commands in the MvvmLight SimpleIoc default
 * container and exposes each one as a read-only property, so views can bind to them through a
 * single locator object. The constructor must run before any property is read, because every
 * getter resolves through ServiceLocator.Current, which the constructor points at
 * SimpleIoc.Default. Registration without a key is lazy. Each type is built on its first
 * resolution, and later calls return that same cached instance. As a result, every binding that
 * reads a given property shares one object.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Command;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.ViewModel.Page;
using CommonServiceLocator;

namespace CyviNor.Client.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // This provider has to be set before any getter runs. Otherwise ServiceLocator.Current
            // has no container to resolve from, and every property below would fail.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Register<T>() only records the type here and creates nothing yet. SimpleIoc picks a
            // constructor when the instance is first requested and fills its parameters from other
            // registered types, so any dependency a view model takes must also appear in this
            // list.
            SimpleIoc.Default.Register<QuickConnectPageViewModel>();
            SimpleIoc.Default.Register<QuickConnectStatusViewModel>();
            SimpleIoc.Default.Register<BandwidthGraphViewModel>();
            SimpleIoc.Default.Register<ConnectAnywhereViewModel>();
            SimpleIoc.Default.Register<ConnectButtonViewModel>();
            SimpleIoc.Default.Register<LoginPageViewModel>();
            SimpleIoc.Default.Register<ConnectDialogViewModel>();
            SimpleIoc.Default.Register<ProgressSpinnerViewModel>();
            SimpleIoc.Default.Register<VpnErrorViewModel>();
            SimpleIoc.Default.Register<ServerListViewModel>();
            SimpleIoc.Default.Register<FilterServerListViewModel>();
            SimpleIoc.Default.Register<AccountPageViewModel>();
            SimpleIoc.Default.Register<ChangePasswordDialogViewModel>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<CloseWindowDialogViewModel>();
            SimpleIoc.Default.Register<ServerMapViewModel>();
            SimpleIoc.Default.Register<TapInstallViewModel>();
            SimpleIoc.Default.Register<TaskbarViewModel>();
            SimpleIoc.Default.Register<ServerMaintenanceSoonDialogViewModel>();
            SimpleIoc.Default.Register<InfoPageViewModel>();
            SimpleIoc.Default.Register<HighLoadViewModel>();
            SimpleIoc.Default.Register<LoggingListViewModel>();

            
            // Resolving these two now forces them to be constructed at startup instead of on first
            // binding. Any work done in their constructors therefore happens even if no view ever
            // reads their properties. Because this runs before the commands below are registered,
            // those constructors cannot receive any of those commands through injection.
            SimpleIoc.Default.GetInstance<HighLoadViewModel>();
            SimpleIoc.Default.GetInstance<VpnErrorViewModel>();

            // Commands are registered after the view models and resolved the same way, keyless and
            // lazily. Each command is therefore a single shared instance wherever it is bound.
            SimpleIoc.Default.Register<ConnectBackedCommand>();
            SimpleIoc.Default.Register<ConnectSpecificCommand>();
            SimpleIoc.Default.Register<ConnectHighCapacityCommand>();
            SimpleIoc.Default.Register<DisconnectCommand>();
            SimpleIoc.Default.Register<ExitApplicationCommand>();
        }

        /// <summary>
        /// Every getter follows this pattern. Repeated reads, for example by several views binding
        /// the same property, return the same instance rather than a fresh one. That is why state
        /// held in a view model is visible across all views bound to it.
        /// </summary>
        public QuickConnectPageViewModel QuickConnectPage
        {
            get { return ServiceLocator.Current.GetInstance<QuickConnectPageViewModel>(); }
        }

        public QuickConnectStatusViewModel QuickConnectStatusElement
        {
            get { return ServiceLocator.Current.GetInstance<QuickConnectStatusViewModel>(); }
        }

        public ConnectButtonViewModel ConnectButtonElement
        {
            get { return ServiceLocator.Current.GetInstance<ConnectButtonViewModel>(); }
        }

        public LoginPageViewModel LoginPage
        {
            get { return ServiceLocator.Current.GetInstance<LoginPageViewModel>(); }
        }

        public BandwidthGraphViewModel BandwidthGraphElement
        {
            get { return ServiceLocator.Current.GetInstance<BandwidthGraphViewModel>(); }
        }

        public ConnectAnywhereViewModel ConnectAnywhereElement
        {
            get { return ServiceLocator.Current.GetInstance<ConnectAnywhereViewModel>(); }
        }

        public ConnectDialogViewModel ConnectDialog
        {
            get { return ServiceLocator.Current.GetInstance<ConnectDialogViewModel>(); }
        }

        public ProgressSpinnerViewModel ProgressSpinnerElement
        {
            get { return ServiceLocator.Current.GetInstance<ProgressSpinnerViewModel>(); }
        }

        /// <summary>
        /// This instance may already exist when it is first bound, since the constructor resolves
        /// VpnErrorViewModel eagerly.
        /// </summary>
        public VpnErrorViewModel VpnErrorDialog
        {
            get { return ServiceLocator.Current.GetInstance<VpnErrorViewModel>(); }
        }

        public ServerListViewModel ServerList
        {
            get { return ServiceLocator.Current.GetInstance<ServerListViewModel>(); }
        }

        public FilterServerListViewModel FilterServer
        {
            get { return ServiceLocator.Current.GetInstance<FilterServerListViewModel>(); }
        }
        
        public AccountPageViewModel AccountPage
        {
            get { return ServiceLocator.Current.GetInstance<AccountPageViewModel>(); }
        }

        public ChangePasswordDialogViewModel ChangePasswordDialog
        {
            get { return ServiceLocator.Current.GetInstance<ChangePasswordDialogViewModel>(); }
        }

        public MainViewModel MainViewModel
        {
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public SettingsViewModel SettingsPage
        {
            get { return ServiceLocator.Current.GetInstance<SettingsViewModel>(); }
        }

        public CloseWindowDialogViewModel CloseWindowDialog
        {
            get { return ServiceLocator.Current.GetInstance<CloseWindowDialogViewModel>(); }
        }

        public ServerMapViewModel ServerMap
        {
            get { return ServiceLocator.Current.GetInstance<ServerMapViewModel>(); }
        }

        public TaskbarViewModel Taskbar
        {
            get { return ServiceLocator.Current.GetInstance<TaskbarViewModel>(); }
        }

        /// <summary>
        /// Command properties are typed as ICommand, so bindings see only Execute, CanExecute and
        /// CanExecuteChanged, while the container still resolves the concrete class.
        /// </summary>
        public ICommand ConnectSpecificCommand
        {
            get { return ServiceLocator.Current.GetInstance<ConnectSpecificCommand>(); }
        }

        public ICommand ConnectBackedCommand
        {
            get { return ServiceLocator.Current.GetInstance<ConnectBackedCommand>(); }
        }

        public ICommand ConnectHighCapacityCommand
        {
            get { return ServiceLocator.Current.GetInstance<ConnectHighCapacityCommand>(); }
        }

        public ICommand ExitApplicationCommand
        {
            get { return ServiceLocator.Current.GetInstance<ExitApplicationCommand>(); }
        }

        /// <summary>
        /// Like the other getters, this one depends on TapInstallViewModel having been registered
        /// in the constructor. Without that registration, resolution through the locator fails when
        /// the binding first reads it.
        /// </summary>
        public TapInstallViewModel TapInstallDialog
        {
            get { return ServiceLocator.Current.GetInstance<TapInstallViewModel>(); }
        }

        public ServerMaintenanceSoonDialogViewModel ServerMaintenanceSoonDialog
        {
            get { return ServiceLocator.Current.GetInstance<ServerMaintenanceSoonDialogViewModel>(); }
        }

        public InfoPageViewModel InfoPage
        {
            get { return ServiceLocator.Current.GetInstance<InfoPageViewModel>(); }
        }

        /// <summary>
        /// Adding a new view model takes two matching edits: a Register call in the constructor and
        /// a getter here. A getter whose type was never registered cannot be resolved.
        /// </summary>
        public LoggingListViewModel LoggingListView
        {
            get { return ServiceLocator.Current.GetInstance<LoggingListViewModel>(); }
        }

        /// <summary>
        /// This method is static and has an empty body, so calling it releases none of the
        /// instances held by SimpleIoc.Default.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
