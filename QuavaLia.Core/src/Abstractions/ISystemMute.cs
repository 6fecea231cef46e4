/*
 * Mutes other audio, restores it, and recovers the mute state after a crash.
 */
namespace QuavaLia.Core.Abstractions;

public interface ISystemMute
{
    void MuteOthers();
    void Restore();
    void RecoverFromCrash();
}
