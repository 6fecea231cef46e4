/*
 * Reads and sets whether the app is registered to launch at startup.
 */
namespace QuavaLia.Core.Abstractions;

public interface IStartupRegistration
{
    bool IsEnabled { get; }
    void SetEnabled(bool enabled);
}
