namespace QuavaLia.Core.Abstractions;

/// <summary>Foreground-window detection (spec §12.4)</summary>
public interface IForegroundContext
{
    AppContextSnapshot Capture();
    nint CurrentHwnd();
}
