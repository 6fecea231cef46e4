/*
 * Immutable value records for a network peer, a microphone device, a foreground-window snapshot
 * and a field's surrounding text, with shared empty instances for the two context records.
 */
namespace QuavaLia.Core.Abstractions;

// 环境层的纯数据类型：IMicSource / IContextSensor / IScreenshotSource 的契约。
// core 里的实现与测试桩都面向这些类型。

public sealed record LanPeer(string Host, int Port);

public sealed record MicDevice(string Id, string Name);

public sealed record AppContextSnapshot(nint Hwnd, string ExeName, string AppName, string WindowTitle, bool IsElevated)
{
    public static AppContextSnapshot Empty { get; } = new(0, "", "", "", false);
}

public sealed record FieldContext(string Before, string After, string Selected)
{
    public static FieldContext Empty { get; } = new("", "", "");

    /// <summary>
    /// True only when all three strings are zero-length.
    /// </summary>
    public bool IsEmpty => Before.Length == 0 && After.Length == 0 && Selected.Length == 0;
}
