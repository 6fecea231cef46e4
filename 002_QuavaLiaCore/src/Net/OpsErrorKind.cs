namespace QuavaLia.Core.Net;

/// <summary>Why a bearer-authed OPS-console call failed (net states collapsed: every transport failure is Server).</summary>
public enum OpsErrorKind { BadResponse, Server, TrialRejected }
