// Stand-in for the NetSparkleUpdater library, written from the App's calls.
using System.Xml;
using System.Xml.Linq;

namespace NetSparkleUpdater;

/// <summary>One release in the appcast.</summary>
public class AppCastItem
{
    /// <summary><c>sparkle:version</c>: the build that is compared with the running one.</summary>
    public string? Version { get; set; }

    /// <summary><c>sparkle:shortVersionString</c>: the version shown to people.</summary>
    public string? ShortVersion { get; set; }

    public string? Description { get; set; }

    /// <summary>The enclosure URL, made absolute against the appcast URL.</summary>
    public string? DownloadLink { get; set; }

    /// <summary><c>sparkle:signature</c>: base64 Ed25519 signature of the download.</summary>
    public string? DownloadSignature { get; set; }

    /// <summary>The enclosure <c>length</c> in bytes, 0 when unknown.</summary>
    public long UpdateSize { get; set; }

    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    /// <summary>Reads the RSS items that have an enclosure URL and a version.</summary>
    internal static List<AppCastItem> Parse(byte[] xml, Uri appcastUri)
    {
        using var reader = XmlReader.Create(new MemoryStream(xml),
            new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
        var items = new List<AppCastItem>();
        foreach (var item in XDocument.Load(reader).Descendants("item"))
        {
            var enclosure = item.Element("enclosure");
            var url = (string?)enclosure?.Attribute("url");
            var version = (string?)enclosure?.Attribute(Sparkle + "version");
            if (enclosure is null || string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(version)) continue;
            items.Add(new AppCastItem
            {
                Version = version.Trim(),
                ShortVersion = (string?)enclosure.Attribute(Sparkle + "shortVersionString"),
                Description = (string?)item.Element("description"),
                DownloadLink = new Uri(appcastUri, url.Trim()).AbsoluteUri,
                DownloadSignature = (string?)enclosure.Attribute(Sparkle + "signature"),
                UpdateSize = long.TryParse((string?)enclosure.Attribute("length"), out var length) ? length : 0,
            });
        }
        return items;
    }
}
