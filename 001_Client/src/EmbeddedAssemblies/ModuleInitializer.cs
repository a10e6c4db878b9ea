using System.Runtime.CompilerServices;

namespace EmbeddedAssemblies
{
    internal class ModuleInitializer
    {
        /// <summary>
        /// NoInlining keeps this empty method as a real call in its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Run()
        {
        }
    }
}
