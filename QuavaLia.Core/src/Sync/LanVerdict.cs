namespace QuavaLia.Core.Sync;

/// <summary>
/// LAN verdict: <see cref="Ok"/> = secret verified; <see cref="Rejected"/> = verified EQUAL
/// (this phone's own identity cert — rediscovered self) or MISSING (an unpaired phone); <see cref="Unavailable"/>
/// = the Mac's secret store probe is unavailable or pairing is disabled (self-exclusion must NOT fire).
/// </summary>
public enum LanVerdict { Ok = 0, Rejected = 1, Unavailable = 2 }
