namespace CyviNor.Client.Services
{
    public interface IBlockerService
    {
        /// <summary>
        /// Three independent toggles; nothing in this interface ties one to another.
        /// </summary>
        bool KillSwitchEnabled { get; set; }

        bool DNSLeakPreventionEnabled { get; set; }

        bool IPv6LeakPreventionEnabled { get; set; }
    }
}
