/*
 * Harmony prefixes for game input methods: while the plugin's live instance captures input, each
 * skips the original and forces a neutral result (false, true, zero or a zero vector); otherwise
 * the original runs.
 */
using UnityEngine;

namespace StormControl {
public static class MenuInput {
    public static bool Captured => Plugin.Live && Plugin.Live.CapturesInput;
    public static bool AllowNative() => !Captured;
    public static bool FalseWhileCaptured(ref bool __result) { if (!Captured) return true; __result = false; return false; }
    public static bool TrueWhileCaptured(ref bool __result) { if (!Captured) return true; __result = true; return false; }
    public static bool ZeroWhileCaptured(ref float __result) { if (!Captured) return true; __result = 0f; return false; }
    public static bool VectorWhileCaptured(ref Vector2 __result) { if (!Captured) return true; __result = Vector2.zero; return false; }
}
}
