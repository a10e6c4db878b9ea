namespace CyviNor.Client.JotSettings
{
    /// <summary>The settings Jot keeps in the application data folder (App.OnStartup tracks them).</summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Initialized so that a new instance never has null AuthenticationSettings. App.OnStartup
        /// reads Username and Password from it.
        /// </summary>
        public AuthenticationSettings AuthenticationSettings { get; set; } = new AuthenticationSettings();
    }
}
