/*
 * Carries a server configuration for the maintenance-soon dialog; nothing else is set.
 */
using ZALNEVEL.Data.Entity;

namespace CyviNor.Client.ViewModel.Element {
	public class ServerMaintenanceSoonDialogViewModel {
		public ServerConfiguration Configuration { get; set; }

		public ServerMaintenanceSoonDialogViewModel() {
		}
	}
}
