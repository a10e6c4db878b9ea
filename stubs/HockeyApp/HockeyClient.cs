// Plain stand-in for HockeySDK for WPF (Microsoft.HockeyApp; the crash-report service is retired): configures nothing, sends nothing.
using System.Resources;
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public interface IHockeyClient
    {
    }

    public interface IHockeyClientConfigurable
    {
    }

    public class HockeyClient : IHockeyClient, IHockeyClientConfigurable
    {
        public static IHockeyClient Current { get; } = new HockeyClient();
    }

    public static class HockeyClientExtensions
    {
        public static IHockeyClientConfigurable Configure(this IHockeyClient client, string appId) => (IHockeyClientConfigurable)client;

        public static IHockeyClientConfigurable UseCustomResourceManager(this IHockeyClientConfigurable client, ResourceManager resourceManager) => client;

        // Nothing is collected, so there is never a crash report to send.
        public static Task<bool> SendCrashesAsync(this IHockeyClient client, bool sendAutomatically) => Task.FromResult(false);
    }
}
