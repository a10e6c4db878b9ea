#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Entity;

#endregion

namespace ZALNEVEL.Data.Context
{
    /// <summary>
    /// ProxyObjectExtensions - This class provides extension methods to cast objects into their intended data model from DbContext proxy objects.
    /// </summary>
    public static class ProxyObjectExtensions
    {
        /// <summary>
        /// UnwrapFromProxyObject - This method unwraps a proxy class produced by a DbContext table object into its base data model type.  
        /// This extension method allows ZALNEVEL to properly serialize/deserialize objects when exporting to JSON.
        /// </summary>
        /// <typeparam name="T">The class that should be produced by the unwrapping procedure.</typeparam>
        /// <param name="context">The current DbContext used to produce the data model.</param>
        /// <param name="proxyObject">The proxy class produced by a DbContext query.</param>
        /// <returns>A class of the specific type provided.</returns>
        public static T UnwrapFromProxyObject<T>(this DbContext context, T proxyObject) where T : class
        {
            // The caller's setting is captured so it is put back on every path; the context may be
            // shared, and leaving proxy creation off would change every later query on it.
            var prevProxyCreationEnabled = context.Configuration.ProxyCreationEnabled;
            T unwrappedResult;

            try
            {
                // Proxy creation is off only for the ToObject call, so the copy is built from the
                // current values as the plain type rather than as a proxy. CurrentValues holds
                // scalar and complex properties, so navigation properties are not carried into the
                // copy.
                context.Configuration.ProxyCreationEnabled = false;
                unwrappedResult = (T)context.Entry(proxyObject).CurrentValues.ToObject();
            }
            catch (Exception ex)
            {
                // The failure path restores the setting before rethrowing, matching the restore on
                // the success path below.
                context.Configuration.ProxyCreationEnabled = prevProxyCreationEnabled;
                throw ex;
            }

            // Restore happens before returning so the context is left as it was found.
            context.Configuration.ProxyCreationEnabled = prevProxyCreationEnabled;
            return unwrappedResult;
        }

        /// <summary>
        /// UnwrapFromProxyCollection - This method unwraps a proxy collection produced by a DbContext query into its base data model type collection.
        /// </summary>
        /// <typeparam name="T">The class that should be produced by the unwrapping procedure.</typeparam>
        /// <param name="context">The current DbContext used to produce the data model.</param>
        /// <param name="proxyCollection">The proxy collection produced by a DbContext query.</param>
        /// <returns>A collection of objects of the specific type provided.</returns>
        public static List<T> UnwrapFromProxyCollection<T>(this DbContext context, List<T> proxyCollection) where T : class
        {
            var unwrappedObjectCollection = new List<T>();
            // Each element is unwrapped on its own and toggles the setting once. Order is kept, an
            // empty list gives an empty list, and a null list throws before any work.
            proxyCollection.ForEach(x => unwrappedObjectCollection.Add(context.UnwrapFromProxyObject<T>(x)));
            return unwrappedObjectCollection;
        }
    }
}
