using System;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Client
{
    /// <summary>
    /// Used for the handling of requests to connect to a server which has too high a load ("high capacity") to allow a new
    /// connection.
    /// </summary>
    public class ServerHighCapacityException : Exception
    {
        public Server Server { get; private set; }

        public VpnConnectionType IntendedConnectionType { get; set; }

        public VpnProtocolType IntendedProtocolType { get; set; }

        public ServerHighCapacityException(Server server, VpnConnectionType intendedConnectionType, VpnProtocolType intendedProtocolType, String message) : base(message)
        {
            Server = server;
            IntendedProtocolType = intendedProtocolType;
            IntendedConnectionType = intendedConnectionType;
        }
    }

    /// <summary>
    /// Used for the handling of requests to connect to a server which has maintenance coming up soon.
    /// </summary>
    public class ServerMaintenanceSoonException : Exception
    {
        public ServerConfiguration Configuration { get; private set; }

        public ServerMaintenanceSoonException(ServerConfiguration configuration)
        {
            Configuration = configuration;
        }
    }

    /// <summary>
    /// Used for the handling of a SettingsDatabase that fails to respond to a simple query, which suggests some kind of
    /// corruption of the underlying SQLite file.
    /// </summary>
    public class SettingsDatabaseCorruptException : Exception
    {
        public SettingsDatabaseCorruptException(String message) : base(message) { }
        public SettingsDatabaseCorruptException(String message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Used for warning the user about a missing suitable TAP device.
    /// </summary>
    public class TapDeviceNotFoundException : Exception
    {
        public TapDeviceNotFoundException(String message) : base(message) { }
        public TapDeviceNotFoundException(String message, Exception inner) : base(message, inner) { }
    }

    public class ServerConfigurationNotFoundException : Exception
    {
        public Server ServerObject { get; private set; }

        public ServerConfigurationNotFoundException(Server server, String message = "No appropriate configuration found.") : base(message)
        {
            ServerObject = server;
        }

        public ServerConfigurationNotFoundException(Server server, String message, Exception inner) : base(message, inner)
        {
            ServerObject = server;
        }
    }

    /// <summary>
    /// Used when no city of the selected country can take a connection.
    /// </summary>
    public class BestCityNotFoundException : Exception
    {
        public Country Country { get; private set; }

        public BestCityNotFoundException(Country country, String message) : base(message)
        {
            Country = country;
        }
    }

    /// <summary>
    /// Used when no server of the selected city can take a connection.
    /// </summary>
    public class BestServerNotFoundException : Exception
    {
        public City City { get; private set; }

        public BestServerNotFoundException(City city, String message) : base(message)
        {
            City = city;
        }
    }
}
