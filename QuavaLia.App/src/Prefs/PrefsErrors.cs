using QuavaLia.Core.Localization;
using QuavaLia.Core.Net;

namespace QuavaLia.App.Prefs;

/// User-facing text for account-server failures, so every place that surfaces these errors
/// uses the same wording. A message the server sent wins; anything else is phrased locally.
static class PrefsErrors
{
    public static string Describe(System.Exception e) => e is OpsException ops
        ? ops.ServerMessage is { Length: > 0 } server ? server
        : ops.Kind == OpsErrorKind.BadResponse ? L.OpsErrorBadResponse
        : L.OpsErrorServer(ops.Status)
        : e.Message;
}
