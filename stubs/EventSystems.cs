// Stand-in for the engine's UI event system (UnityEngine.EventSystems): not its code. Update counts the frames
// in which it would send pointer events to the game's UI.
namespace UnityEngine.EventSystems {
public class BaseInputModule { public bool active=true; public void DeactivateModule() => active=false; }
public class EventSystem {
    public static EventSystem current;
    public BaseInputModule currentInputModule=new BaseInputModule();
    public int updates;
    public void Update() => updates++;
}
}
