namespace QuavaLia.Core.Sync;

// Length travels as long: the spec allows bodies up to 4GB.
public sealed record LanRequestHead(int Status, string Error,
    string From = "", string Filename = "", string Ticket = "",
    long Length = 0, bool ExpectContinue = false)
{
    public bool IsValid => Status == 0;
}
