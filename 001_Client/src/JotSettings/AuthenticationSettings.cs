using System;

namespace CyviNor.Client.JotSettings
{
    /// <summary>The saved login of the last user ("Remember me").</summary>
    public class AuthenticationSettings
    {
        /// <summary>
        /// Hidden startup is allowed only when Username and Password are both non-null.
        /// </summary>
        public string Username { get; set; }

        public string Password { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime AccessExpiry { get; set; }
    }
}
