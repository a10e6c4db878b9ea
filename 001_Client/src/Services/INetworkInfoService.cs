using System.ComponentModel;
using System.Net;
using CyviNor.Client.Models;

namespace CyviNor.Client.Services
{
    /// <summary>
    /// Both properties are get-only; RefreshData is the only member here that asks for new values.
    /// </summary>
    public interface INetworkInfoService : INotifyPropertyChanged
    {
        IPAddress CurrentAddress { get; }

        Location CurrentLocation { get; }

        void RefreshData();
    }
}
