// Stand-in for the game engine (UnityEngine): not the engine's code. Only the members the plug-in calls, kept
// as plain state. Its immediate-mode GUI draws nothing: it records the label lines and buttons of a frame, and
// lets the host click one button or type into one named field for the next input event.
using System; using System.Collections.Generic; using System.Linq; using System.Reflection; using System.Runtime.ExceptionServices;
namespace UnityEngine {
public class Object {
    public string name { get; set; }
    public HideFlags hideFlags { get; set; }
    bool destroyed;
    /// <summary>As in the engine, a destroyed object reads as false.</summary>
    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    /// <summary>Destroying a component calls its OnDestroy, as the engine does.</summary>
    public static void Destroy(Object o) { if(!o) return; o.destroyed=true; (o as MonoBehaviour)?.SendMessage("OnDestroy"); }
}
public class MonoBehaviour : Object {
    /// <summary>Calls the named method, of any visibility, if the component has one: how the engine runs Awake, Update, OnGUI and OnDestroy.</summary>
    public void SendMessage(string method) {
        try { GetType().GetMethod(method,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(this,null); }
        catch(TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
    }
}
public class GameObject : Object {
    public bool activeInHierarchy { get; set; } = true;
    /// <summary>Adding a component runs its Awake.</summary>
    public T AddComponent<T>() where T : MonoBehaviour, new() { var c=new T{name=name}; c.SendMessage("Awake"); return c; }
}
public class Texture : Object { public FilterMode filterMode { get; set; } }
/// <summary>Nothing is drawn, so the pixels are not kept.</summary>
public class Texture2D : Texture {
    public Texture2D(int width,int height) {}
    public void SetPixel(int x,int y,Color color) {}
    public void Apply() {}
}
public class Font : Object {
    public static Font CreateDynamicFontFromOSFont(string[] names,int size) => new Font{name=names[0]};
    public void RequestCharactersInTexture(string text,int size,FontStyle style) {}
}
public enum HideFlags { None, HideAndDontSave=61 }
public enum FilterMode { Point, Bilinear }
public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
public enum FontStyle { Normal, Bold }
public struct Vector2 { public float x,y; public Vector2(float x,float y) { this.x=x; this.y=y; } public static Vector2 zero => default; }
public struct Vector3 { public float x,y,z; public Vector3(float x,float y,float z) { this.x=x; this.y=y; this.z=z; } }
public struct Vector2Int { public int x,y; public Vector2Int(int x,int y) { this.x=x; this.y=y; } }
public struct Color { public float r,g,b,a; public Color(float r,float g,float b,float a) { this.r=r; this.g=g; this.b=b; this.a=a; } public static Color white => new Color(1,1,1,1); }
public struct Matrix4x4 { public Vector3 scale; public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4{scale=v}; }
public struct Rect {
    public float x,y,width,height;
    public Rect(float x,float y,float width,float height) { this.x=x; this.y=y; this.width=width; this.height=height; }
    public Vector2 position { get => new Vector2(x,y); set { x=value.x; y=value.y; } }
}
public class RectOffset {
    public int left,right,top,bottom;
    public RectOffset(int left,int right,int top,int bottom) { this.left=left; this.right=right; this.top=top; this.bottom=bottom; }
    public int horizontal => left+right; public int vertical => top+bottom;
}
public static class Mathf {
    public static float Min(float a,float b) => Math.Min(a,b); public static float Min(params float[] values) => values.Min(); public static float Max(float a,float b) => Math.Max(a,b);
    public static float Clamp(float v,float min,float max) => v<min?min:v>max?max:v; public static int Clamp(int v,int min,int max) => v<min?min:v>max?max:v;
    public static float Ceil(float v) => MathF.Ceiling(v); public static float Abs(float v) => Math.Abs(v);
}
public static class Screen { public static int width=1920, height=1080; }
/// <summary>The host advances both once a frame.</summary>
public static class Time { public static float unscaledTime; public static int frameCount; }
public static class Application { public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url); }

public enum EventType { MouseDown, MouseUp, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Used }
public class Event {
    /// <summary>Set by the host before each OnGUI pass: Layout, the input event if any, Repaint.</summary>
    public static Event current=new Event{type=EventType.Layout};
    public EventType type;
    public bool isMouse => type==EventType.MouseDown||type==EventType.MouseUp;
    public void Use() => type=EventType.Used;
}
public class GUIContent { public string text; public GUIContent(string text) { this.text=text; } }
public class GUIStyleState { public Texture2D background; public Color textColor; }
public class GUIStyle {
    public Font font; public int fontSize; public bool wordWrap, richText, stretchWidth; public TextAnchor alignment; public FontStyle fontStyle;
    public float fixedHeight, lineHeight; public RectOffset padding=new RectOffset(0,0,0,0), margin=new RectOffset(0,0,0,0), border=new RectOffset(0,0,0,0);
    public GUIStyleState normal=new GUIStyleState(), onNormal=new GUIStyleState(), hover=new GUIStyleState(), onHover=new GUIStyleState(),
        focused=new GUIStyleState(), onFocused=new GUIStyleState(), active=new GUIStyleState(), onActive=new GUIStyleState();
    public GUIStyle() {}
    public GUIStyle(GUIStyle other) {
        foreach(var f in typeof(GUIStyle).GetFields()) f.SetValue(this,f.GetValue(other) is GUIStyleState s ? new GUIStyleState{background=s.background,textColor=s.textColor} : f.GetValue(other));
    }
    /// <summary>Each character is as wide as the font size.</summary>
    public Vector2 CalcSize(GUIContent content) => new Vector2(content.text.Length*fontSize+padding.horizontal,fontSize+padding.vertical);
    /// <summary>Draws nothing: records the text as a label line of this frame.</summary>
    public void Draw(Rect position,GUIContent content,bool isHover,bool isActive,bool on,bool hasKeyboardFocus) => GUI.Drawn.Add((content.text,false,true));
}
public class GUISettings { public Color cursorColor, selectionColor; }
public class GUISkin { public GUISettings settings=new GUISettings(); public GUIStyle window=new GUIStyle(); }
public class GUILayoutOption { }
public static class GUI {
    public static Matrix4x4 matrix; public static Color color; public static int depth; public static bool enabled=true; public static GUISkin skin=new GUISkin();
    /// <summary>What the last Repaint drew, in order: label lines, and buttons with whether they were enabled.</summary>
    public static readonly List<(string Text,bool Button,bool Enabled)> Drawn=new List<(string,bool,bool)>();
    /// <summary>For the next MouseUp: the n-th button whose trimmed text starts with Click. Clicked tells whether it was reached enabled.</summary>
    public static string Click; public static int ClickIndex=1; public static bool? Clicked;
    /// <summary>For the next KeyDown: the text typed into the field named TypeInto, which is cleared once it is reached.</summary>
    public static string TypeInto, Typed;
    internal static string nextControlName; static int matches;
    public delegate void WindowFunction(int id);
    public static void SetNextControlName(string name) => nextControlName=name;
    public static void DrawTexture(Rect position,Texture image) {}
    public static Rect Window(int id,Rect rect,WindowFunction func,string text,GUIStyle style) { matches=0; func(id); return rect; }
    public static void DragWindow(Rect position) {}
    internal static bool Button(string text) {
        var type=Event.current.type;
        if(type==EventType.Repaint) Drawn.Add((text,true,enabled));
        if(type!=EventType.MouseUp||Click==null||!text.Trim().StartsWith(Click,StringComparison.Ordinal)||++matches!=ClickIndex) return false;
        Clicked=enabled; return enabled;
    }
    internal static string TextField(string value) {
        string name=nextControlName; nextControlName=null;
        if(Event.current.type!=EventType.KeyDown||name==null||name!=TypeInto) return value;
        TypeInto=null; return Typed;
    }
}
public static class GUILayout {
    public static void BeginHorizontal(params GUILayoutOption[] options) {} public static void BeginHorizontal(GUIStyle style,params GUILayoutOption[] options) {}
    public static void EndHorizontal() {}
    public static void BeginVertical(params GUILayoutOption[] options) {} public static void BeginVertical(GUIStyle style,params GUILayoutOption[] options) {}
    public static void EndVertical() {}
    public static Vector2 BeginScrollView(Vector2 position,params GUILayoutOption[] options) => position;
    public static void EndScrollView() {}
    public static void FlexibleSpace() {} public static void Space(float pixels) {}
    public static bool Button(string text,GUIStyle style,params GUILayoutOption[] options) => GUI.Button(text);
    public static string TextField(string text,GUIStyle style,params GUILayoutOption[] options) => GUI.TextField(text);
    public static GUILayoutOption Width(float width) => new GUILayoutOption();
    public static GUILayoutOption Height(float height) => new GUILayoutOption();
    public static GUILayoutOption MinHeight(float height) => new GUILayoutOption();
}
public static class GUILayoutUtility {
    /// <summary>Lays nothing out: the area is as wide as allowed, so a label is never wrapped.</summary>
    public static Rect GetRect(float minWidth,float maxWidth,float minHeight,float maxHeight,GUIStyle style,params GUILayoutOption[] options) => new Rect(0,0,maxWidth,minHeight);
}
}
