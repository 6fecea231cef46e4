/*
 * Plays two audio cues, one marking start and one marking stop.
 */
namespace QuavaLia.Core.Abstractions;

public interface ISoundCues
{
    void PlayStart();
    void PlayStop();
}
