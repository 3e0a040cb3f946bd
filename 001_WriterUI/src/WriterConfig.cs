/*
 * Keeps the application's persisted settings in one process-wide object that is created lazily and
 * stored as indented JSON under the user's application-data folder. The first read of Instance
 * loads the file. If the file is missing, or reading or parsing it throws, defaults are built and
 * written out. Only JsonProperty members reach the file; the extension lists always take their
 * constructor defaults. After loading, every change raised by the text-control settings saves the
 * whole object again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using EditorCore;
using FalconProgrammer.Services;
using Newtonsoft.Json;
using ReactiveUI;

namespace Writer.UI;

public class WriterConfig : ReactiveObject
{
    private MainWindowModel? _mainWindowModel;
    private NormalSetting? _normalSetting;
    private TextControlConfig? _textControlConfig;
    private HistoryViewModel? _historyViewModel;
    private WindowLocationService? _mainWindowStatus;
    private List<string>? _richFileExtensions;
    private List<string>? _textFileExtensions;
    private List<string>? _hexFileExtensions;

    [JsonProperty]
    public MainWindowModel? MainWindowModel
    {
        get => _mainWindowModel;
        set => _mainWindowModel = value;
    }

    [JsonProperty]
    public NormalSetting? NormalSetting
    {
        get => _normalSetting;
        set => _normalSetting = value;
    }

    [JsonProperty]
    public TextControlConfig? TextControlConfig
    {
        get => _textControlConfig;
        set => _textControlConfig = value;
    }

    [JsonProperty]
    public HistoryViewModel? HistoryViewModel
    {
        get => _historyViewModel;
        set => _historyViewModel = value;
    }

    [JsonProperty]
    public WindowLocationService? MainWindowStatus
    {
        get => _mainWindowStatus;
        set => _mainWindowStatus = value;
    }

    /// <summary>
    /// JsonIgnore keeps these lists out of the file in both directions, so each load starts from
    /// the values set in the constructor.
    /// </summary>
    [JsonIgnore]
    public List<string>? RichFileExtensions
    {
        get => _richFileExtensions;
        set => _richFileExtensions = value;
    }

    [JsonIgnore]
    public List<string>? TextFileExtensions
    {
        get => _textFileExtensions;
        set => _textFileExtensions = value;
    }

    [JsonIgnore]
    public List<string>? HexFileExtensions
    {
        get => _hexFileExtensions;
        set => _hexFileExtensions = value;
    }

    public WriterConfig()
    {
        _mainWindowModel = new MainWindowModel();
        _normalSetting = new NormalSetting();
        _textControlConfig = new TextControlConfig();
        _historyViewModel = new HistoryViewModel();

        _mainWindowStatus = new WindowLocationService();
        _richFileExtensions = [];
        _textFileExtensions =
        [
            ".txt",
            ".log",
            ".json",
            ".xml"
        ];
        _hexFileExtensions = [];
    }

    /// <summary>
    /// Set once, by the first Instance read that wins the lock, and never replaced.
    /// </summary>
    private static WriterConfig? instance;
    private static readonly object Lock = new object();

    public static WriterConfig Instance
    {
        get
        {
            if (instance == null)
            {
                lock (Lock)
                {
                    // The second null check inside the lock stops two threads that both passed the
                    // outer check from each loading the file and creating separate instances.
                    if (instance == null)
                    {
                        instance = LoadFromFile();
                    }
                }
            }

            return instance;
        }
    }

    [JsonIgnore]
    public static string ConfigSaveRootPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        ConstDefine.CompanyName,
        ConstDefine.ProductName);

    /// <summary>
    /// Evaluated once, when the type is first used, so the path stays fixed for the process.
    /// </summary>
    private static readonly string SaveFilePath = Path.Combine(ConfigSaveRootPath, "config.json");

    private static WriterConfig LoadFromFile()
    {
        WriterConfig? config = null;

        try
        {
            if (File.Exists(SaveFilePath))
            {
                // Content that deserializes to null, such as the literal null, yields defaults
                // here; these are not saved, because config is no longer null at the next check.
                config = JsonConvert.DeserializeObject<WriterConfig>(File.ReadAllText(SaveFilePath)) ?? new WriterConfig();
            }
        }
        catch (Exception e)
        {
            Trace.TraceError(e.ToString());
        }
        
        // Reached when the file is absent or an exception was caught, so an unparsable file is
        // overwritten with defaults.
        if (config == null)
        {
            config = new WriterConfig();
            config.SaveToFile();
        }
        
        // The handler is attached to the object held at this moment, so assigning a new
        // TextControlConfig later would leave changes on it unsaved.
        config.TextControlConfig.PropertyChanged += config.TextControlConfig_PropertyChanged; 
        
        return config;
    }

    public void TextControlConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        SaveToFile();
    }

    public void SaveToFile()
    {
        try
        {
            var directory = Path.GetDirectoryName(SaveFilePath);
            // Creates the folder on the first save, since File.WriteAllText does not create
            // missing directories.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(SaveFilePath, json);
        }
        catch(Exception ex) 
        {
            // Failures are only traced, so callers cannot tell whether the save succeeded.
            Trace.TraceError(ex.ToString());
        }
    }
}
