// Stand-in for the mod loader (BepInEx, BepInEx.Configuration): not its code. The config is kept in memory and
// the log is printed to the console. The loader ships its own Harmony build, which also has UnpatchSelf.
using System; using System.Collections.Generic; using UnityEngine;
namespace BepInEx {
[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute { public string GUID, Name, Version; public BepInPlugin(string guid,string name,string version) { GUID=guid; Name=name; Version=version; } }
public class ManualLogSource {
    readonly string source; public ManualLogSource(string source) { this.source=source; }
    public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
    public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
}
public class BaseUnityPlugin : MonoBehaviour {
    public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();
    protected ManualLogSource Logger { get; }
    protected BaseUnityPlugin() { Logger=new ManualLogSource(GetType().Name); }
}
}
namespace BepInEx.Configuration {
public class ConfigEntry<T> { public T Value { get; set; } }
public class ConfigFile {
    readonly Dictionary<string,object> entries=new Dictionary<string, object>();
    /// <summary>Binding a key again returns the same entry.</summary>
    public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description) {
        if(!entries.TryGetValue(section+"."+key,out var entry)) entries[section+"."+key]=entry=new ConfigEntry<T>{Value=defaultValue};
        return (ConfigEntry<T>)entry;
    }
}
}
namespace HarmonyLib {
public static class LoaderHarmonyExtensions {
    /// <summary>Removes only the patches made under this instance's id.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
}
