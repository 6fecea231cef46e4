using QuavaLia.Core.AppMap;
using QuavaLia.Core.Storage;

namespace QuavaLia.Core.Refine;

/// Picks the scene-aware prompt's scene_mode for one pipeline run. An explicit cleanup mode forces
/// that scene; otherwise the app map's sceneMode for the foreground exe or window title is used,
/// or null when it is unknown.
public sealed class SceneModeResolver
{
    private readonly AppMapTable _map;

    public SceneModeResolver(AppMapTable map)
    {
        _map = map;
    }

    public string? Resolve(CleanupMode mode, string? exeName, string? windowTitle)
    {
        return mode switch
        {
            CleanupMode.Casual => "chat",
            CleanupMode.Email => "email",
            CleanupMode.Notes => "note",
            CleanupMode.Code => "command",
            _ => _map.ResolveForContext(exeName, windowTitle)?.SceneMode,
        };
    }
}
