// Stand-in for the engine's input system (UnityEngine.InputSystem): not its code. The host presses one key for
// one frame by setting Keyboard.current.pressed; mouse buttons are plain flags.
namespace UnityEngine.InputSystem {
public enum Key { None, Escape, F8 }
public class ButtonControl { public bool isPressed; }
public class KeyControl : ButtonControl { public bool wasPressedThisFrame; }
public class Keyboard {
    public static Keyboard current=new Keyboard();
    /// <summary>The key pressed this frame, or None.</summary>
    public Key pressed;
    public KeyControl this[Key key] => new KeyControl{wasPressedThisFrame=key!=Key.None&&key==pressed,isPressed=key!=Key.None&&key==pressed};
    public KeyControl escapeKey => this[Key.Escape];
    public ButtonControl anyKey => new ButtonControl{isPressed=pressed!=Key.None};
}
public class Mouse {
    public static Mouse current=new Mouse();
    public ButtonControl leftButton=new ButtonControl(), rightButton=new ButtonControl(), middleButton=new ButtonControl(), forwardButton=new ButtonControl(), backButton=new ButtonControl();
}
}
