/*
 * Serves a Sparkle-style RSS appcast for each product, built from the update-folder files whose
 * names match "product_version", newest version first. Each item's enclosure holds the download
 * address under /app-cast/{product}/files, the file length, the version and a base64 Ed25519
 * signature of the whole file. The seed for that signature is read again from the PEM key on every
 * feed request. The files route serves only a name found among that product's items, and the
 * version ping stores the device's reported version before answering with the highest version, or
 * empty text if there is none. A one-part version gets ".0" appended because Version.Parse needs
 * at least two parts.
 */
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CheckServer;

// The update feed (UrlAppCast) and version ping (UrlCheckUpdate) of the AutoUpdater. The items are the
// files named "{product}_{version}[.ext]" in the folder of the setting UpdateFolder (default: "updates"
// in the content root), each signed (Ed25519) with the private key of the setting UpdateKey (default:
// update_key.pem beside this file); the AutoUpdater ships the public key as dsa_pub.pem.
public static class UpdateFeed
{
    // Device id -> the version it last reported.
    public static readonly ConcurrentDictionary<string, string> ReportedVersions = new();

    static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    static readonly Regex ItemName = new(@"^(?<product>.+)_(?<version>\d+(?:\.\d+){0,3})(?:\.[A-Za-z]\w*)?$");

    public static void Map(WebApplication app)
    {
        string Folder() => app.Configuration["UpdateFolder"] ?? Path.Combine(app.Environment.ContentRootPath, "updates");
        byte[] Seed() => PrivateSeed(File.ReadAllText(app.Configuration["UpdateKey"] ?? Path.Combine(SourceDir(), "update_key.pem")));

        IEnumerable<(string File, Version Version)> Items(string product) =>
            (Directory.Exists(Folder()) ? Directory.GetFiles(Folder()) : [])
            .Select(f => (File: f, Match: ItemName.Match(Path.GetFileName(f))))
            .Where(x => x.Match.Success && string.Equals(x.Match.Groups["product"].Value, product, StringComparison.OrdinalIgnoreCase))
            .Select(x => (x.File, Version.Parse(x.Match.Groups["version"].Value.Contains('.') ? x.Match.Groups["version"].Value : x.Match.Groups["version"].Value + ".0")))
            .OrderByDescending(x => x.Item2);

        IResult Feed(HttpRequest req, string product)
        {
            var seed = Seed();
            var channel = new XElement("channel", new XElement("title", product));
            foreach (var (file, version) in Items(product))
            {
                var data = File.ReadAllBytes(file);
                var url = $"{req.Scheme}://{req.Host}{req.PathBase}/app-cast/{Uri.EscapeDataString(product)}/files/{Uri.EscapeDataString(Path.GetFileName(file))}";
                channel.Add(new XElement("item",
                    new XElement("title", $"{product} {version}"),
                    new XElement("pubDate", File.GetLastWriteTimeUtc(file).ToString("R")),
                    new XElement("enclosure", new XAttribute("url", url), new XAttribute("length", data.Length),
                        new XAttribute("type", "application/octet-stream"), new XAttribute(Sparkle + "version", version),
                        new XAttribute(Sparkle + "edSignature", Convert.ToBase64String(Ed25519.Sign(seed, data))))));
            }
            var rss = new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "sparkle", Sparkle), channel);
            return Results.Content(rss.ToString(), "application/rss+xml; charset=utf-8");
        }

        app.MapGet("/app-cast/{product}/APPCAST_FILE", (HttpRequest req, string product) => Feed(req, product));
        app.MapGet("/app-cast/{product}/{arch}/APPCAST_FILE", (HttpRequest req, string product) => Feed(req, product));
        app.MapGet("/app-cast/{product}/files/{file}", (string product, string file) =>
        {
            var path = Items(product).Select(i => i.File).FirstOrDefault(f => Path.GetFileName(f) == file);
            return path == null ? Results.NotFound() : Results.File(path, "application/octet-stream", file);
        });
        // The ping answers with the newest version placed for the product.
        app.MapGet("/clients/{product}/versions/latest/assemblies/latest", (HttpRequest req, string product) =>
        {
            ReportedVersions[req.Query["device_id"].FirstOrDefault() ?? ""] = (req.Query["version"].FirstOrDefault() ?? "").Trim();
            return Results.Text(Items(product).Select(i => i.Version.ToString()).FirstOrDefault() ?? "");
        });
    }

    static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    // PKCS#8 PEM of an Ed25519 key: the seed is its last 32 bytes.
    static byte[] PrivateSeed(string pem) =>
        Convert.FromBase64String(string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim())))[^32..];

    // Ed25519 signing (RFC 8032, section 5.1.6).
    static class Ed25519
    {
        static readonly BigInteger P = BigInteger.Pow(2, 255) - 19;
        static readonly BigInteger L = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");
        static readonly BigInteger D = Mod(-121665 * Inv(121666));
        static readonly (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) B = BasePoint();

        static BigInteger Mod(BigInteger a) => (a % P + P) % P;
        static BigInteger Inv(BigInteger a) => BigInteger.ModPow(a, P - 2, P);

        static (BigInteger, BigInteger, BigInteger, BigInteger) BasePoint()
        {
            var y = Mod(4 * Inv(5));
            var xx = Mod((y * y - 1) * Inv(D * y * y + 1));
            var x = BigInteger.ModPow(xx, (P + 3) / 8, P);
            if (Mod(x * x - xx) != 0) x = Mod(x * BigInteger.ModPow(2, (P - 1) / 4, P));
            if (!x.IsEven) x = P - x;
            return (x, y, 1, Mod(x * y));
        }

        static (BigInteger, BigInteger, BigInteger, BigInteger) Add((BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) p, (BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) q)
        {
            var a = Mod((p.Y - p.X) * (q.Y - q.X));
            var b = Mod((p.Y + p.X) * (q.Y + q.X));
            var c = Mod(2 * p.T * q.T * D);
            var d = Mod(2 * p.Z * q.Z);
            var (e, f, g, h) = (b - a, d - c, d + c, b + a);
            return (Mod(e * f), Mod(g * h), Mod(f * g), Mod(e * h));
        }

        static (BigInteger, BigInteger, BigInteger, BigInteger) Mul(BigInteger s, (BigInteger, BigInteger, BigInteger, BigInteger) p)
        {
            (BigInteger, BigInteger, BigInteger, BigInteger) q = (0, 1, 1, 0);
            for (; s > 0; s >>= 1, p = Add(p, p))
                if (!s.IsEven) q = Add(q, p);
            return q;
        }

        static byte[] Encode((BigInteger X, BigInteger Y, BigInteger Z, BigInteger T) p)
        {
            var zi = Inv(p.Z);
            var y = Mod(p.Y * zi);
            if (!Mod(p.X * zi).IsEven) y |= BigInteger.One << 255;
            return Bytes(y);
        }

        static byte[] Bytes(BigInteger n)
        {
            var b = new byte[32];
            n.ToByteArray(isUnsigned: true).CopyTo(b, 0);
            return b;
        }

        static BigInteger Num(ReadOnlySpan<byte> b) => new(b, isUnsigned: true);

        public static byte[] Sign(byte[] seed, byte[] message)
        {
            var h = SHA512.HashData(seed);
            h[0] &= 248;
            h[31] &= 127;
            h[31] |= 64;
            var a = Num(h.AsSpan(0, 32));
            var publicKey = Encode(Mul(a, B));
            var r = Num(SHA512.HashData([.. h[32..], .. message])) % L;
            var rEncoded = Encode(Mul(r, B));
            var k = Num(SHA512.HashData([.. rEncoded, .. publicKey, .. message])) % L;
            return [.. rEncoded, .. Bytes((r + k * a) % L)];
        }
    }
}
