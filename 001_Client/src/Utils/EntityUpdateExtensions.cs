/*
 * Updates an already loaded Country, City, Server and ServerConfiguration tree in place from a
 * newly fetched tree. Each Merge copies scalar fields from the new object and removes children
 * that the new tree lacks. It then merges children found in both trees, matched by the entities'
 * own Equals, and adopts new children after pointing their parent reference at the existing owner.
 * Once the children are settled, each level except ServerConfiguration may force itself hidden
 * based on them, so hiding spreads upward from servers to countries. Calling Merge on a Country
 * updates that whole branch.
 */
namespace CyviNor.Client.Utils {
    using System;
    using System.Data.Entity;
    using System.Collections.Generic;
    using System.Linq;
    using ZALNEVEL.Data;
    using ZALNEVEL.Data.Entity;
    
    
    public static class EntityUpdateExtensions {
        
        /// <summary>
        /// Copies only the fields shown here; the configuration's identity and its Server link are
        /// left unchanged.
        /// </summary>
        public static void Merge(this ZALNEVEL.Data.Entity.ServerConfiguration configuration, ZALNEVEL.Data.Entity.ServerConfiguration newConfiguration) {
            configuration.Capacity = newConfiguration.Capacity;
            configuration.ScrambleWord = newConfiguration.ScrambleWord;
            configuration.IsHidden = newConfiguration.IsHidden;
        }
        
        public static void Merge(this ZALNEVEL.Data.Entity.Server server, ZALNEVEL.Data.Entity.Server newServer) {
            server.IsHidden = newServer.IsHidden;
            server.IPAddress = newServer.IPAddress;
            server.ScheduledMaintenanceDate = newServer.ScheduledMaintenanceDate;
            server.IsOnline = newServer.IsOnline;
            server.Capacity = newServer.Capacity;
            // IsHidden was just copied from newServer, so this can only force it to true. For
            // example, Capacity 100 with IsOnline false hides the server even if the incoming
            // value was visible.
            if (((server.Capacity >= 100) 
                        && (server.IsOnline == false))) {
                server.IsHidden = true;
            }
            // ToList materialises the lazy Except result first; otherwise removing from
            // ServerConfigurations while Except is still reading it would modify the collection
            // during enumeration.
            foreach (ZALNEVEL.Data.Entity.ServerConfiguration configuration in server.ServerConfigurations.Except(newServer.ServerConfigurations).ToList()) {
                server.ServerConfigurations.Remove(configuration);
            }
            foreach (ZALNEVEL.Data.Entity.ServerConfiguration configuration in newServer.ServerConfigurations) {
                ZALNEVEL.Data.Entity.ServerConfiguration existingConfiguration = server.ServerConfigurations.FirstOrDefault(x => (x.Equals(configuration)));
                if ((existingConfiguration != null)) {
                    existingConfiguration.Merge(configuration);
                }
                else {
                    // An incoming configuration is reused as is, so its back reference must point
                    // at the existing server before it joins the collection.
                    configuration.Server = server;
                    server.ServerConfigurations.Add(configuration);
                }
            }
            // Runs after removals and additions, so a server left with no configurations is hidden
            // whatever flag came in.
            if ((server.ServerConfigurations.Count == 0)) {
                server.IsHidden = true;
            }
        }
        
        /// <summary>
        /// Same three steps as the Server merge (remove, merge or adopt, then hide), one level up.
        /// </summary>
        public static void Merge(this ZALNEVEL.Data.Entity.City city, ZALNEVEL.Data.Entity.City newCity) {
            city.IsHidden = newCity.IsHidden;
            foreach (ZALNEVEL.Data.Entity.Server server in city.Servers.Except(newCity.Servers).ToList()) {
                city.Servers.Remove(server);
            }
            foreach (ZALNEVEL.Data.Entity.Server server in newCity.Servers) {
                ZALNEVEL.Data.Entity.Server existingServer = city.Servers.FirstOrDefault(x => (x.Equals(server)));
                if ((existingServer != null)) {
                    existingServer.Merge(server);
                }
                else {
                    server.City = city;
                    city.Servers.Add(server);
                }
            }
            // Checked after the child merges have applied their own hiding rules. For example,
            // three servers of which two are hidden keep the incoming flag, but if all three are
            // hidden the city is hidden.
            if (((city.Servers.Count == 0) 
                        || (city.Servers.Count == city.Servers.Count(x => x.IsHidden)))) {
                city.IsHidden = true;
            }
        }
        
        /// <summary>
        /// Top of the hierarchy: a country is hidden when it has no cities or every city ended up
        /// hidden, which can follow from every server being hidden.
        /// </summary>
        public static void Merge(this ZALNEVEL.Data.Entity.Country country, ZALNEVEL.Data.Entity.Country newCountry) {
            country.IsHidden = newCountry.IsHidden;
            foreach (ZALNEVEL.Data.Entity.City city in country.Cities.Except(newCountry.Cities).ToList()) {
                country.Cities.Remove(city);
            }
            foreach (ZALNEVEL.Data.Entity.City city in newCountry.Cities) {
                ZALNEVEL.Data.Entity.City existingCity = country.Cities.FirstOrDefault(x => (x.Equals(city)));
                if ((existingCity != null)) {
                    existingCity.Merge(city);
                }
                else {
                    city.Country = country;
                    country.Cities.Add(city);
                }
            }
            if (((country.Cities.Count == 0) 
                        || (country.Cities.Count == country.Cities.Count(x => x.IsHidden)))) {
                country.IsHidden = true;
            }
        }
    }
}
