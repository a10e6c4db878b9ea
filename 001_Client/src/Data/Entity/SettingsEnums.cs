using System.ComponentModel;

namespace CyviNor.Client.Data.Entity
{
    [TypeConverter(typeof(CyviNor.Client.Utils.WPF.EnumDescriptionTypeConverter))]
    public enum NetworkInfoServiceType
    {
        [Description("CyviNor.example")]
        CYVINOR
    }

    public enum QuitType
    {
        QUIT,
        HIDE,
        ASK
    }

    /// <summary>
    /// NO_CONNECT is 0, so an unset StartupType field reads as NO_CONNECT.
    /// </summary>
    public enum StartupType
    {
        NO_CONNECT,
        LAST_CONNECTED,
        FASTEST_SERVER,
        FASTEST_IN_COUNTRY
    }
}
