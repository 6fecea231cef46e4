using System;

namespace QuavaLia.Core.Abstractions;

public interface IClipboardService
{
    /// <summary>A third-party app wrote text to the clipboard (§11: clipboard monitoring + history).</summary>
    event Action<string> TextCopied;

    /// <summary>Start monitoring third-party clipboard changes.</summary>
    void Start();

    /// <summary>Stop monitoring and release the listener.</summary>
    void Stop();

    /// <summary>Programmatic write (skips self-write recording)</summary>
    void SetText(string text, bool excludeFromHistory = true);

    string GetText();

    /// <summary>Mark that the next clipboard write is from this app (so pasting does not self-trigger the monitor)</summary>
    void NoteSelfWrite();
}
