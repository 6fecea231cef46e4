namespace QuavaLia.Platform;

/// <summary>
/// The dwExtraInfo tag on every key this app injects, so the keyboard hook can tell its own input
/// (KeyEvent.IsOwnInjection) from the user's and from other programs'.
/// </summary>
internal static class InjectionMarker
{
    public const nint Value = 0x51564C41;

    /// <summary>The hook's self-test key stroke; the hook eats it.</summary>
    public const nint Ping = Value + 1;

    public static bool IsOwn(nint extraInfo) => extraInfo == Value || extraInfo == Ping;
}
