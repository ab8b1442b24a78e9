// The terminal's part, and no more: it sets up the plug-in API as the POS terminal does, loads the plug-in
// and reports what came of it.
using System;
using System.Globalization;
using Resto.Front.Api;
using Resto.Front.Api.DallaTra;

internal static class Program
{
    private static void Main()
    {
        var culture = CultureInfo.GetCultureInfo("uk-UA");
        var log = new ConsoleLog();
        PluginContext.Log = log;
        PluginContext.Operations = new OperationService { HostTerminalSettings = new HostTerminalSettings { Culture = culture, UICulture = culture } };
        PluginContext.Notifications = new Notifications();

        Console.WriteLine("Terminal: loading BelsaViaFiscalDriverPlugin");
        new BelsaViaFiscalDriverPlugin();

        Console.WriteLine($"Terminal: culture {CultureInfo.CurrentCulture.Name}, plug-in warnings: {log.Entries.FindAll(entry => entry.StartsWith("WARN")).Count}");
        Console.WriteLine($"Terminal: the plug-in asked to be shut down: {PluginContext.ShutdownRequested}");
    }
}
