namespace QuavaLia.Core.Net;

/// <summary>Why a bearer-authed OPS-console call failed (net states collapsed: every transport failure is Server).</summary>
public enum OpsErrorKind
{
    BadResponse, Server, TrialRejected,
    /// <summary>The trial was already used on this device or account.</summary>
    TrialConflict = TrialRejected,
    /// <summary>The server answered with an error status.</summary>
    Rejected,
}
