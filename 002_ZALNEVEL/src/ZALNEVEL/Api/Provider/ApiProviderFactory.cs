#region Using Directives

using System;
using ZALNEVEL.Api.Provider.CyviNor;
using ZALNEVEL.Api.Provider.LorleLio;

#endregion

namespace ZALNEVEL.Api.Provider
{
    /// <summary>
    /// ApiProviderFactory - This is the API Provider factory class to generate API Provider class types.
    /// </summary>
    internal static class ApiProviderFactory
    {
        /// <summary>
        /// GetApiProvider - This method returns an API Provider class instance based on the API Provide type passed.
        /// </summary>
        /// <param name="ApiProvider">The ApiProviderType of API Provider class to spawn.</param>
        /// <returns>The API Provider class of the passed type</returns>
        /// <exception cref="NotImplementedException">This is thrown if an invalid API provider type is passed to this method.</exception>
        public static IApiProvider GetApiProvider(ApiProviderType ApiProvider)
        {
            switch (ApiProvider)
            {
                case ApiProviderType.LorleLio:
                    return new LorleLioApiProvider();

                case ApiProviderType.CyviNorVpn:
                    return new CyviNorVpnApiProvider();

                default:
                    throw new NotImplementedException("The API provider specified is not implemented and cannot be used.");
            }
        }
    }
}
