using System.Collections.Concurrent;
using System.Runtime.Versioning;
using Interop.UIAutomationClient;
using QuavaLia.Core.Abstractions;
using QuavaLia.Core.Diagnostics;

namespace QuavaLia.Platform.Injection;

/// <summary>
/// The focused text field through UI Automation: the text around the caret, whether the focus takes
/// text, and (for the injection primitives) a ValuePattern write. Every UIA call runs on one MTA worker
/// thread; the callers' timeouts are honoured even when a target hangs.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class UiaFieldContextReader : IFieldContextReader, IDisposable
{
    private const int UIA_ValuePatternId = 10002;
    private const int UIA_TextPatternId = 10014;
    private const int UIA_EditControlTypeId = 50004;
    private const int UIA_DocumentControlTypeId = 50030;
    private const uint ConnectionTimeoutMs = 1000;
    private const uint TransactionTimeoutMs = 1000;

    // A little more than Core keeps (200 graphemes before, 120 after).
    private const int BeforeChars = 400;
    private const int AfterChars = 240;
    private const int SelectedChars = 2000;

    private static readonly TimeSpan EditableTimeout = TimeSpan.FromMilliseconds(150);

    private readonly BlockingCollection<Action> _work = new();
    private readonly Thread _worker;
    private IUIAutomation2? _uia; // worker thread only

    public UiaFieldContextReader()
    {
        _worker = new Thread(WorkLoop) { IsBackground = true, Name = "uia" };
        _worker.SetApartmentState(ApartmentState.MTA);
        _worker.Start();
    }

    public Task<FieldContext> ReadAsync(TimeSpan timeout, CancellationToken ct = default) =>
        RunAsync(ReadFocused, FieldContext.Empty, timeout, ct);

    public bool? IsFocusedEditable() =>
        RunAsync<bool?>(FocusedIsEditable, null, EditableTimeout, default).GetAwaiter().GetResult();

    /// <summary>Replaces the selection (or inserts at the caret) of the focused field by a ValuePattern
    /// write of the whole value. False when the field has no writable ValuePattern.</summary>
    internal Task<bool> SetFocusedValueAsync(string text, TimeSpan timeout, CancellationToken ct) =>
        RunAsync(() => SetFocused(text), false, timeout, ct);

    public void Dispose()
    {
        if (_work.IsAddingCompleted) return;
        _work.CompleteAdding();
        _worker.Join(TimeSpan.FromSeconds(1));
    }

    private async Task<T> RunAsync<T>(Func<T> work, T fallback, TimeSpan timeout, CancellationToken ct)
    {
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            _work.Add(() =>
            {
                if (result.Task.IsCompleted) return; // the caller gave up already
                try { result.TrySetResult(work()); }
                catch (Exception e)
                {
                    AppLog.Inject.Debug("UI Automation call failed: {Error}", e.GetType().Name);
                    result.TrySetResult(fallback);
                }
            }, ct);
        }
        catch (Exception e) when (e is InvalidOperationException or OperationCanceledException)
        {
            return fallback;
        }

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var finished = await Task.WhenAny(result.Task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false);
        cts.Cancel();
        if (finished != result.Task) result.TrySetResult(fallback);
        return await result.Task.ConfigureAwait(false);
    }

    private void WorkLoop()
    {
        foreach (var action in _work.GetConsumingEnumerable()) action();
        _uia = null;
    }

    private IUIAutomationElement? Focused()
    {
        if (_uia is null)
        {
            var uia = (IUIAutomation2)new CUIAutomation8();
            uia.ConnectionTimeout = ConnectionTimeoutMs;
            uia.TransactionTimeout = TransactionTimeoutMs;
            _uia = uia;
        }
        var element = _uia.GetFocusedElement();
        if (element is null || element.CurrentProcessId == Environment.ProcessId || element.CurrentIsPassword != 0)
            return null;
        return element;
    }

    private FieldContext ReadFocused()
    {
        var element = Focused();
        if (element is null) return FieldContext.Empty;

        if (element.GetCurrentPattern(UIA_TextPatternId) is IUIAutomationTextPattern text && Selection(text) is { } selection)
        {
            var before = selection.Clone();
            before.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, selection, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
            before.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, TextUnit.TextUnit_Character, -BeforeChars);
            var after = selection.Clone();
            after.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, selection, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
            after.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, AfterChars);
            return new FieldContext(before.GetText(-1) ?? "", after.GetText(AfterChars) ?? "", selection.GetText(SelectedChars) ?? "");
        }

        if (element.GetCurrentPattern(UIA_ValuePatternId) is IUIAutomationValuePattern value)
        {
            var all = value.CurrentValue ?? "";
            return new FieldContext(all.Length > BeforeChars ? all[^BeforeChars..] : all, "", "");
        }
        return FieldContext.Empty;
    }

    private bool? FocusedIsEditable()
    {
        var element = Focused();
        if (element is null) return null;
        if (element.GetCurrentPattern(UIA_ValuePatternId) is IUIAutomationValuePattern value)
            return value.CurrentIsReadOnly == 0;
        int type = element.CurrentControlType;
        if (type is UIA_EditControlTypeId or UIA_DocumentControlTypeId)
            return element.GetCurrentPattern(UIA_TextPatternId) is not null && element.CurrentHasKeyboardFocus != 0;
        return false;
    }

    private bool SetFocused(string insert)
    {
        var element = Focused();
        if (element?.GetCurrentPattern(UIA_ValuePatternId) is not IUIAutomationValuePattern value || value.CurrentIsReadOnly != 0)
            return false;

        string before, after;
        if (element.GetCurrentPattern(UIA_TextPatternId) is IUIAutomationTextPattern text && Selection(text) is { } selection)
        {
            var head = text.DocumentRange;
            head.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, selection, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
            var tail = text.DocumentRange;
            tail.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, selection, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
            before = head.GetText(-1) ?? "";
            after = tail.GetText(-1) ?? "";
        }
        else
        {
            before = value.CurrentValue ?? "";
            after = "";
        }
        value.SetValue(before + insert + after);
        return true;
    }

    private static IUIAutomationTextRange? Selection(IUIAutomationTextPattern text)
    {
        var ranges = text.GetSelection();
        return ranges is { Length: > 0 } ? ranges.GetElement(0) : null;
    }
}
