/*
 * Keeps mod settings for each game state object in a weak table, so they live as long as that
 * state, and exposes them as one extra JSON property on the state type. Saving writes it only when
 * something was set; loading replaces the entry with a validated copy.
 */
using Newtonsoft.Json; using Newtonsoft.Json.Serialization;
using System; using System.Collections.Generic; using System.Linq; using System.Runtime.CompilerServices;

namespace StormControl {
public sealed class SessionData {
    public int Schema=1; public string Id=Guid.NewGuid().ToString("N");
    public Dictionary<string,double> Values=new Dictionary<string, double>();
    public Dictionary<string,int> MinimumStock=new Dictionary<string, int>();
    public HashSet<string> Favorites=new HashSet<string>();
    public bool Modified; public bool Invalid;
    /// <summary>
    /// Unset multipliers read as 1 and, through Flag, unset toggles read as off.
    /// </summary>
    public double Get(string key,double fallback=1) => Values.TryGetValue(key,out double v)?v:fallback;
    public bool Flag(string key) => Get(key,0)!=0;
    public void Reset() { Values.Clear(); MinimumStock.Clear(); }
    /// <summary>
    /// Any bad field or value discards everything and marks the data Invalid, which makes Patches
    /// ignore it; non-empty data is marked Modified so it is saved again.
    /// </summary>
    public void Validate() {
        if(Schema!=1||string.IsNullOrEmpty(Id)||Values==null||MinimumStock==null||Favorites==null||Values.Count>100||MinimumStock.Count>500
            ||Values.Any(p=>!Options.Valid(p.Key,p.Value))||MinimumStock.Any(p=>string.IsNullOrEmpty(p.Key)||p.Value<0)) {
            Invalid=true; Modified=true; Values=new Dictionary<string, double>(); MinimumStock=new Dictionary<string, int>(); Favorites=new HashSet<string>();
        }
        if(Values.Count>0 || MinimumStock.Count>0) Modified=true;
    }
}
public static class SaveContract {
    public const string PropertyName="torvotixStormControl";
    static readonly ConditionalWeakTable<object,SessionData> Data=new ConditionalWeakTable<object,SessionData>();
    public static Type StateType;
    /// <summary>
    /// Creates an empty entry on first access.
    /// </summary>
    public static SessionData For(object state) => Data.GetValue(state,_=>new SessionData());
    public static void AddProperty(Type type,IList<JsonProperty> properties) {
        if(type!=StateType || properties.Any(p=>p.PropertyName==PropertyName)) return;
        // Replace makes the deserializer build a fresh SessionData and pass it to SetValue;
        // ShouldSerialize uses TryGetValue so checking never creates an entry.
        properties.Add(new JsonProperty{PropertyName=PropertyName,PropertyType=typeof(SessionData),DeclaringType=type,Readable=true,Writable=true,
            ValueProvider=new Provider(),ObjectCreationHandling=ObjectCreationHandling.Replace,
            ShouldSerialize=target=>Data.TryGetValue(target,out var d)&&(d.Modified||d.Values.Count>0||d.Favorites.Count>0)});
    }
    sealed class Provider : IValueProvider {
        public object GetValue(object target)=>For(target);
        public void SetValue(object target,object value) {
            var data=value as SessionData ?? new SessionData{Invalid=true,Modified=true}; data.Validate();
            // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed
            // first.
            Data.Remove(target); Data.Add(target,data);
        }
    }
}
}
