// The hosts' part, and no more: loads the plug-in as the mod loader does, runs its frames as the engine does, and
// takes a player's input as commands (key, click, type, wait, show, leave, enter).
using System; using System.Collections.Generic; using System.Globalization; using System.Linq;
using Eremite.Controller; using Eremite.Model.State; using Eremite.Services;
using Newtonsoft.Json; using StormControl; using UnityEngine; using UnityEngine.EventSystems; using UnityEngine.InputSystem;
namespace Example {
public sealed class Host : IDisposable {
    const float FrameTime=0.1f;
    public readonly Plugin Plugin;
    readonly BuildingsService buildings; readonly OreService ores;
    string save, status;
    public static GameServices Services => GameController.Instance?.GameServices;

    public Host() {
        Time.unscaledTime=0; Time.frameCount=0; Keyboard.current=new Keyboard(); Mouse.current=new Mouse();
        EventSystem.current=new EventSystem(); GUI.Drawn.Clear(); GUI.Click=null; GUI.TypeInto=null;
        MainController.Instance=Settlement.Meta();
        (buildings,ores)=Settlement.Map();
        Enter();
        Plugin=new GameObject{name="BepInEx_Manager"}.AddComponent<Plugin>();
    }
    public void Dispose() { UnityEngine.Object.Destroy(Plugin); GameController.Instance=null; }

    /// <summary>The lines of the last frame's screen: labels as they are, buttons in brackets.</summary>
    public IEnumerable<string> Screen => GUI.Drawn.Select(d => !d.Button ? d.Text : "[" + d.Text.Trim() + "]" + (d.Enabled ? "" : " (disabled)"));
    /// <summary>The menu's status line: the last label of the last frame, or null when the menu is closed.</summary>
    public string Status => GUI.Drawn.LastOrDefault(d => !d.Button).Text;

    /// <summary>Runs one command, at least one frame; returns what it could not do, or null.</summary>
    public string Run(string line) {
        var parts=line.Trim().Split(' ',2); string rest=parts.Length>1?parts[1].Trim():"", problem=null; int frame=Time.frameCount;
        switch(parts[0]) {
            case "key":
                if(!Enum.TryParse(rest,true,out Key key)) { problem="no key " + rest; break; }
                Keyboard.current.pressed=key; Frame(); Keyboard.current.pressed=Key.None; break;
            case "click":
                var words=rest.Split(' '); bool counted=words.Length>1&&words[^1].All(char.IsDigit);
                GUI.Click=counted?string.Join(" ",words[..^1]):rest; GUI.ClickIndex=counted?int.Parse(words[^1]):1; GUI.Clicked=null;
                Frame(EventType.MouseUp);
                problem=GUI.Clicked==null?"no button starts with " + GUI.Click:GUI.Clicked==false?"the button is disabled":null;
                GUI.Click=null; Frame(); break;
            case "type":
                var field=rest.Split(' ',2); GUI.TypeInto="StormControl." + field[0]; GUI.Typed=field.Length>1?field[1]:"";
                Frame(EventType.KeyDown);
                if(GUI.TypeInto!=null) problem="no field " + field[0];
                GUI.TypeInto=null; break;
            case "wait":
                if(!float.TryParse(rest,NumberStyles.Float,CultureInfo.InvariantCulture,out float seconds)) { problem="not a number of seconds: " + rest; break; }
                for(float end=Time.unscaledTime+seconds;Time.unscaledTime<end;) Frame(); break;
            case "show":
                Frame(); Console.WriteLine(GUI.Drawn.Count==0?"(the menu is closed)":string.Join("\n",Screen)); break;
            case "leave": Leave(); break;
            case "enter": if(GameController.Instance!=null) problem="already in the settlement"; else Enter(); break;
            default: problem="unknown command " + parts[0]; break;
        }
        if(Time.frameCount==frame) Frame();
        string now=Status;
        if(now!=null&&now!=status) Console.WriteLine("» " + (status=now));
        return problem;
    }

    /// <summary>One engine frame: Update, then OnGUI for the layout, the input event if any, and the repaint.</summary>
    void Frame(EventType? input=null) {
        Time.frameCount++; Time.unscaledTime+=FrameTime;
        Plugin.SendMessage("Update");
        Pass(EventType.Layout);
        if(input!=null) Pass(input.Value);
        GUI.Drawn.Clear(); Pass(EventType.Repaint);
    }
    void Pass(EventType type) { Event.current=new Event{type=type}; Plugin.SendMessage("OnGUI"); }

    /// <summary>Leaves for the world map: the settlement's services go, the meta services stay.</summary>
    void Leave() { save=Services?.GameSaveService.lastSave ?? save; GameController.Instance=null; }
    /// <summary>Enters the settlement from its last save if there is one, always into a new state object.</summary>
    void Enter() => GameController.Instance=Settlement.Enter(save==null?Settlement.NewState():JsonConvert.DeserializeObject<GameState>(save),buildings,ores);
}
}
