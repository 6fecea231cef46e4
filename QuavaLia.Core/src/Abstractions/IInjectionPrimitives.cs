/*
 * Declares asynchronous ways to deliver text or backspaces, each returning a bool and taking a
 * cancellation token, most with an optional window handle, plus a synchronous clipboard copy.
 */
namespace QuavaLia.Core.Abstractions;

public interface IInjectionPrimitives
{
    Task<bool> WaitForModifiersReleasedAsync(TimeSpan timeout, CancellationToken ct = default);
    Task<bool> PasteViaClipboardAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null);
    Task<bool> TypeUnicodeAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null);
    Task<bool> SetViaUiaAsync(string text, CancellationToken ct = default, nint? expectedHwnd = null);
    Task<bool> SendBackspacesAsync(int count, CancellationToken ct = default, nint? expectedHwnd = null);
    void CopyToClipboard(string text);
}
