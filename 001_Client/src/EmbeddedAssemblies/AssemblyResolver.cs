using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace EmbeddedAssemblies
{
    /// <summary>
    /// Answers AssemblyResolve: first from assemblies already loaded, by short name, and then from
    /// assemblies stored as resources in this assembly.
    /// </summary>
    internal class AssemblyResolver
    {
        private static Hashtable loadedAssemblies = new Hashtable();
        private static Hashtable extractedFiles = new Hashtable();
        private static bool initialized = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            if (!initialized)
            {
                // The flag is set before subscribing so the handler is attached only once.
                initialized = true;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // One lock serializes every resolution and guards both tables.
            lock(loadedAssemblies)
            {
                string fullName = args.Name.Trim();
                object cached = loadedAssemblies[fullName];
                if (cached == null)
                {
                    try
                    {
                        string shortName = GetShortName(fullName);
                        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                        foreach (Assembly assembly in assemblies)
                        {
                            // Matches on the short name only, ignoring case. Version, culture and
                            // public key are ignored, so any loaded version satisfies the request.
                            if (assembly.GetName().Name.ToUpper() == shortName.ToUpper())
                                return assembly;
                        }
                    }
                    catch
                    {
                    }
                }
                if (cached == null)
                {
                    try
                    {
                        RSACryptoServiceProvider.UseMachineKeyStore = true;
                        string assemblyName = GetShortName(fullName);
                        byte[] nameBytes = System.Text.Encoding.Unicode.GetBytes(assemblyName);
                        // The resource name is the Base64 of the UTF-16LE short name, e.g. "A"
                        // gives bytes 41 00, which becomes "EmbeddedAssemblies.QQA=".
                        string resourceName = "EmbeddedAssemblies." + Convert.ToBase64String(nameBytes);
                        using (Stream resourceStream = typeof(AssemblyResolver).Assembly.GetManifestResourceStream(resourceName))
                        {
                            if (resourceStream != null)
                            {
                                try
                                {
                                    BinaryReader reader = new BinaryReader(resourceStream);
                                    reader.BaseStream.Position = 0;
                                    byte [] buffer = new byte[resourceStream.Length];
                                    reader.Read(buffer, 0, buffer.Length);
                                    reader.Close();
                                    bool loadFromFile = false;
                                    Assembly loaded = null;
                                    try
                                    {
                                        // Loads from memory first. Only a FileLoadException or a
                                        // BadImageFormatException falls back to a copy written
                                        // under the temp folder.
                                        loaded = Assembly.Load(buffer);
                                    }
                                    catch (System.IO.FileLoadException)
                                    {
                                        loadFromFile = true;
                                    }
                                    catch (System.BadImageFormatException)
                                    {
                                        loadFromFile = true;
                                    }
                                    if (loadFromFile)
                                    {
                                        string tempDirectory = Path.Combine(Path.GetTempPath(), resourceName);
                                        string filePath = Path.Combine(tempDirectory, assemblyName + ".dll");
                                        // The file is written when it is missing or has not yet
                                        // been written by this process. A write failure is
                                        // ignored, and LoadFile then uses whatever file exists, or
                                        // throws.
                                        if(!File.Exists(filePath) || !extractedFiles.ContainsKey(filePath))
                                        {
                                            try
                                            {
                                                extractedFiles[filePath] = null;
                                                if(!Directory.Exists(Path.GetDirectoryName(filePath)))
                                                {
                                                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                                                }
                                                FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                                                fileStream.Write(buffer, 0, buffer.Length);
                                                fileStream.Close();
                                            }
                                            catch
                                            {
                                                // This needs to fail silently
                                            }
                                        }
                                        loaded = Assembly.LoadFile(filePath);
                                        loadedAssemblies.Add(fullName, loaded);
                                    } else
                                    {
                                        loadedAssemblies.Add(fullName, loaded);
                                    }
                                    return loaded;
                                }
                                catch (System.Exception)
                                {
                                    // Any failure returns null, so the runtime reports the
                                    // assembly as not found.
                                    return null;
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                }
                // When no resource matches, cached is still null, so null is returned.
                return (Assembly)cached;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetShortName(string name)
        {
            string shortName = name.Trim();
            int commaIndex = shortName.IndexOf(',');
            if (commaIndex >= 0)
                shortName = shortName.Substring(0, commaIndex);
            return shortName;
        }
    }
}
