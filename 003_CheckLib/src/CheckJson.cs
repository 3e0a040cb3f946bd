/*
 * Wraps System.Text.Json with fixed options and builds configuration JSON from files beside the
 * library. Deserialize and Serialize create fresh options on each call: numbers may be read from
 * strings, names match case-insensitively when reading, enums use their names, nulls are omitted
 * when writing, and non-ASCII text stays unescaped. LoadConfigFile reads the base file and, in
 * development, overlays a development file through SimpleObjectMerge.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Buffers;
using System.Text;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace CheckLib;

public class CheckJson
{

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static TValue? Deserialize<TValue>([StringSyntax("Json")] string json)
    {
        JsonSerializerOptions options;
        options = new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        options.Converters.Add(new JsonStringEnumConverter());
        // Returns null for the JSON literal null, and throws JsonException for malformed text or
        // for values that do not fit TValue.
        return JsonSerializer.Deserialize<TValue>(json, options);
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string Serialize(object value)
    {
        JsonSerializerOptions options;
        options = new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
        options.Converters.Add(new JsonStringEnumConverter());
        return JsonSerializer.Serialize(value, options);
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string SimpleObjectMerge(string originalJson, string newContent)
    {
        // Shallow merge of two JSON objects: top-level properties of newContent replace same-named
        // ones whole, and nested objects are not merged. Example: {"a":1,"b":{"x":1}} merged with
        // {"b":{"y":2},"c":3} gives a, then b holding only y, then c.
        var bufferWriter = new ArrayBufferWriter<byte>();
        using var originalDoc = JsonDocument.Parse(originalJson);
        using var newDoc = JsonDocument.Parse(newContent);
        using var writer = new Utf8JsonWriter(bufferWriter, new JsonWriterOptions { Indented = true });

        var originalRoot = originalDoc.RootElement;
        var newRoot = newDoc.RootElement;

        writer.WriteStartObject();

        // `newRoot` に無い既存のプロパティを書き出す
        foreach (var property in originalRoot.EnumerateObject())
        {
            // Original properties that newContent also has are skipped here so that each name is
            // written once. The kept ones come first, in their original order.
            if (!newRoot.TryGetProperty(property.Name, out _))
            {
                property.WriteTo(writer);
            }
        }

        // `newRoot` のプロパティを追加/更新
        foreach (var property in newRoot.EnumerateObject())
        {
            property.WriteTo(writer);
        }

        writer.WriteEndObject();
        // Flush must run before WrittenSpan is read, because the writer buffers its output and is
        // disposed only after the return.
        writer.Flush();

        return Encoding.UTF8.GetString(bufferWriter.WrittenSpan);
    }


	/// <summary>
	/// Config ファイルを読み込んで返す
	/// </summary>
	/// <param name="isDevelopment"></param>
	/// <param name="assemblyName"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string LoadConfigFile(bool isDevelopment, string assemblyName)
    {
        // assemblyName prefixes both file names, e.g. "App" reads App.CheckConfig.json and, in
        // development, App.CheckConfig.Development.json.
        if (string.IsNullOrEmpty(assemblyName))
        {
            throw new Exception("ディレクトリが見つかりません。Not found the directory.");
        }

        // Files are looked up in the directory of the assembly holding this code, not in the
        // working directory. An empty location also ends in the exception below.
        var path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (string.IsNullOrEmpty(path))
        {
            throw new Exception("ディレクトリが見つかりません。Not found the directory.");
        }

		// Configファイルの読み込み。
		string assemblySettingsFile = assemblyName + ".CheckConfig.json";
		var assemblySettingsPath = System.IO.Path.Combine(path, assemblySettingsFile);
		if (System.IO.File.Exists(assemblySettingsPath) == false)
		{
			throw new System.Exception("CheckConfig.json　が見つかりません。プログラムのパスをご覧ください。" + assemblySettingsPath);
		}
        var configString = System.IO.File.ReadAllText(assemblySettingsPath);

		if (isDevelopment)
		{
			string assemblySettingsDevFile = assemblyName + ".CheckConfig.Development.json";
			assemblySettingsDevFile = System.IO.Path.Combine(path, assemblySettingsDevFile);
			// A missing development file is not an error; the base config is returned unchanged.
			if (System.IO.File.Exists(assemblySettingsDevFile))
			{
				var configDevString = System.IO.File.ReadAllText(assemblySettingsDevFile);
				// Configファイルの合成。
				configString = SimpleObjectMerge(configString, configDevString);
			}
		}
		return configString;
    }
}
