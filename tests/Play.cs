// Drives the example host as a player does: the menu opened with F8, then key / click / type / wait commands.
using System; using System.IO; using Eremite.Services; using Example; using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization=true)]
namespace Tests {
static class Play {
    /// <summary>Starts the example host, opens the menu and runs the commands; each must land.</summary>
    public static Host Start(params string[] commands) { var host=new Host(); host.Do("key F8"); host.Do(commands); return host; }
    public static void Do(this Host host,params string[] commands) { foreach(var c in commands) Assert.Null(host.Run(c)); }
    /// <summary>The screen after one more frame, a line each.</summary>
    public static string Shown(this Host host) { host.Do("show"); return string.Join("\n",host.Screen); }
    public static GameServices Services => Host.Services;
    public static int Stock(string good) => Services.StorageService.GetAmount(good);
    /// <summary>What the action printed to the console.</summary>
    public static string Printed(Action action) {
        var old=Console.Out; var output=new StringWriter(); Console.SetOut(output);
        try { action(); } finally { Console.SetOut(old); }
        return output.ToString();
    }
}
}
