/*
 * Implements IPopups by queuing each show request onto one Dispatcher, so callers on any thread
 * can raise the copy-last, hotkey-hint, quota-wall, onboarding and file-received popups without
 * touching UI objects themselves.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using QuavaLia.App.Onboarding;
using QuavaLia.App.Overlays;
using QuavaLia.Core.Abstractions;

namespace QuavaLia.App.Windows;

public sealed class PopupService : IPopups
{
    /// <summary>
    /// Dispatcher of the thread that owns the popup windows; every show call is marshalled through
    /// it.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private readonly CopyLastPopup _copyLast;
    private readonly HotkeyHintPopup _hotkeyHint;
    private readonly QuotaWallOverlay _quotaWall;
    private readonly OnboardingWindow _onboarding;
    private readonly FileReceivedPopup _fileReceived;

    public PopupService(
        Dispatcher dispatcher,
        CopyLastPopup copyLast,
        HotkeyHintPopup hotkeyHint,
        QuotaWallOverlay quotaWall,
        OnboardingWindow onboarding,
        FileReceivedPopup fileReceived)
    {
        _dispatcher = dispatcher;
        _copyLast = copyLast;
        _hotkeyHint = hotkeyHint;
        _quotaWall = quotaWall;
        _onboarding = onboarding;
        _fileReceived = fileReceived;
    }

    public void ShowCopyLast(string text) => Post(() => _copyLast.Show(text));

    public void ShowHotkeyHint(IReadOnlyList<string> hotkeyParts) => Post(() => _hotkeyHint.Show(hotkeyParts));

    public void ShowQuotaWall(QuotaWallKind kind) => Post(() => _quotaWall.Show(kind));

    /// <summary>
    /// Passes the method group directly, because ShowOrActivate needs no arguments.
    /// </summary>
    public void ShowOnboarding() => Post(_onboarding.ShowOrActivate);

    public void ShowFileReceived(string filePath, string fromDeviceName, int totalCount) =>
        Post(() => _fileReceived.Show(filePath, fromDeviceName, totalCount));

    /// <summary>
    /// BeginInvoke queues the action and returns at once, so callers never wait for the popup, and
    /// an exception it throws surfaces on the dispatcher thread rather than at the caller.
    /// </summary>
    private void Post(Action action) => _dispatcher.BeginInvoke(action);
}
