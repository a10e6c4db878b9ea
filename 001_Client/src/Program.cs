using System;
using EmbeddedAssemblies;
using System.Runtime.CompilerServices;

internal class Program
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    static Program()
    {
        AssemblyResolver.Initialize();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [STAThread]
    public static void Main()
    {
        AssemblyResolver.Initialize();
        CyviNor.Client.App.Main();
    }

}
