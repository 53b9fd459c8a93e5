// The Front's part and no more: sets PluginContext with the stand-in Front, creates the plug-in as
// the Front does (the IFrontPlugin type of the plug-in assembly, through reflection), then
// disposes it. Usage: FrontHost.exe [data folder]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api;

internal static class Program
{
    private static int Main(string[] args)
    {
        var dataDirectory = Path.GetFullPath(args.Length > 0 ? args[0] : "front-data");
        Directory.CreateDirectory(dataDirectory);
        new StandInFront(dataDirectory).Install();

        var pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Brarovo.Front.Api.KzAlcoholPlugin.dll");
        try
        {
            var pluginType = LoadableTypes(Assembly.LoadFrom(pluginPath))
                .Single(type => !type.IsAbstract && typeof(IFrontPlugin).IsAssignableFrom(type));
            using (var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType, nonPublic: true))
            {
                Console.WriteLine("Plug-in created: " + pluginType.FullName);
            }

            return 0;
        }
        catch (Exception exception)
        {
            Console.WriteLine("The plug-in could not be created: " + (exception.GetBaseException().Message));
            return 1;
        }
    }

    /// <summary>A type whose base lives in a missing assembly (WPF under Mono) is left out.</summary>
    private static Type[] LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.Where(type => type != null).ToArray();
        }
    }
}
