// Stand-in for NetSparkleUpdater's AppCastItem, UpdateInfo and Configuration (NetSparkleUpdater):
// one item of a Sparkle-style RSS feed, the result of a check, the installed version.
using System.Reflection;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater;

public class AppCastItem
{
    public static readonly XNamespace SparkleNs = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    public string? Title { get; set; }
    public string? Version { get; set; }
    public string? DownloadLink { get; set; }
    public string? DownloadSignature { get; set; }
    public long Length { get; set; }

    // <item><title/><enclosure url="" length="" sparkle:version="" sparkle:edSignature=""/></item>
    public static List<AppCastItem> Parse(string xml, Uri feedUri)
    {
        var items = new List<AppCastItem>();
        foreach (var item in XDocument.Parse(xml).Descendants("item"))
        {
            var enclosure = item.Element("enclosure");
            var url = enclosure?.Attribute("url")?.Value;
            var version = enclosure?.Attribute(SparkleNs + "version")?.Value ?? item.Element(SparkleNs + "version")?.Value;
            if (url == null || ParseVersion(version) == null) continue;
            items.Add(new AppCastItem
            {
                Title = item.Element("title")?.Value,
                Version = version,
                DownloadLink = new Uri(feedUri, url).ToString(),
                DownloadSignature = enclosure!.Attribute(SparkleNs + "edSignature")?.Value,
                Length = long.TryParse(enclosure.Attribute("length")?.Value, out var n) ? n : 0
            });
        }
        return items;
    }

    // "1.2" and "1.2.0.0" are the same version.
    public static Version? ParseVersion(string? text)
    {
        if (!System.Version.TryParse(text?.Trim(), out var v)) return null;
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }
}

public class UpdateInfo
{
    public UpdateInfo(UpdateStatus status, List<AppCastItem>? updates = null)
    {
        Status = status;
        Updates = updates ?? new List<AppCastItem>();
    }

    public UpdateStatus Status { get; }
    // Newer items, newest first.
    public List<AppCastItem> Updates { get; }
}

public class Configuration
{
    // The version of the reference assembly; the entry assembly's when that file is missing.
    public Configuration(string referenceAssembly)
    {
        try
        {
            if (File.Exists(referenceAssembly))
                InstalledVersion = AssemblyName.GetAssemblyName(referenceAssembly).Version?.ToString() ?? "";
        }
        catch (BadImageFormatException)
        {
        }
        if (string.IsNullOrEmpty(InstalledVersion))
            InstalledVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
        _skippedFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "NetSparkleUpdater", Path.GetFileNameWithoutExtension(referenceAssembly) + ".skipped");
    }

    // The skipped version is kept in a file of its own under the user's settings folder, so it lasts to the next start.
    private readonly string _skippedFile;

    public string InstalledVersion { get; set; }
    public string? SkippedVersion
    {
        get => File.Exists(_skippedFile) ? File.ReadAllText(_skippedFile) : null;
        set
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_skippedFile)!);
            File.WriteAllText(_skippedFile, value ?? "");
        }
    }
}
