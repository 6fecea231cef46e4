using System.Collections.Generic;

namespace QuavaLia.Core.Abstractions;

public interface IPopups
{
    void ShowCopyLast(string text);
    void ShowHotkeyHint(IReadOnlyList<string> hotkeyParts);
    void ShowQuotaWall(QuotaWallKind kind);
    void ShowOnboarding();

    /// <summary>Toast for an incoming over-LAN file: received. Saved to disk; auto-dismisses.</summary>
    void ShowFileReceived(string filePath, string fromDeviceName, int totalCount);
}
