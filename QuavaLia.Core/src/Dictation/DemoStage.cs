namespace QuavaLia.Core.Dictation;

/// <summary>
/// Where the always-visible demo pill is in the dictation round trip. <c>Idle</c> is the resting state:
/// no pill is shown on it (result lingering by user choice aside). The rest drive the shared bottom
/// pill's action panel — listening → transcribing → cleaning → done / error — rendered by LivePill's
/// pure demo view-model + renderer.
/// </summary>
public enum DemoStage
{
    Idle,
    Listening,
    Transcribing,
    Cleaning,
    Done,
    Error,
}
