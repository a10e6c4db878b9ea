using System.Windows;
using System.Windows.Input;
using CyviNor.Client.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Utils;
using CyviNor.Client.Views;

namespace CyviNor.Client.ViewModel.Element
{
	public class CloseWindowDialogViewModel : ViewModelBase
	{
		private ISettingsProviderService _settingsProviderService;

		public ICommand CloseModalCommand { get; internal set; }
		public ICommand HideToTrayCommand { get; internal set; }

		public CloseWindowDialogViewModel()
		{
			// Resolved from the default container, so the settings service must be registered
			// before this view model is built.
			_settingsProviderService = SimpleIoc.Default.GetInstance<ISettingsProviderService>();

			CloseModalCommand = new RelayCommand(CloseModal);
			HideToTrayCommand = new RelayCommand(HideToTray);
		}


		/// <summary>
		/// Marks the close as a full quit and closes the main window
		/// </summary>
		public void CloseModal()
		{
			// Set before the window closes so the quit type is already in place for whatever
			// handles the close.
			_settingsProviderService.QuitType = Data.Entity.QuitType.QUIT;
			Application.Current?.MainWindow?.Close();
		}


		/// <summary>
		/// Dismisses the modal view, marks the close as hide to tray and closes the main window
		/// </summary>
		public void HideToTray()
		{
			((IMainWindow)Application.Current?.MainWindow)?.DismissModalView(); 
			_settingsProviderService.QuitType = Data.Entity.QuitType.HIDE;
			Application.Current?.MainWindow?.Close();
		}
	}
}
