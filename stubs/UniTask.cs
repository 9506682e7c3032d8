// Stand-in for Cysharp's UniTask library (Cysharp.Threading.Tasks): not its code. Only the completed task.
namespace Cysharp.Threading.Tasks {
public readonly struct UniTask { public static UniTask CompletedTask => default; }
}
