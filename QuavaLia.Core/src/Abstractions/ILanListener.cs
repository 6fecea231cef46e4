using System.IO;

namespace QuavaLia.Core.Abstractions;

public interface ILanListener
{
    /// <summary>Binds and serves until Stop; invokes the handler (with the framed stream and a per-connection
    /// cancel token) for each inbound connection, bounded by the runtime's connection cap. Returns the bound port.</summary>
    int Start(Func<Stream, CancellationToken, Task> onConnection);
    void Stop();
}
