/*
 * Holds the checker window's state as a reactive model: runtime flags and generation inputs, plus
 * prediction toggles that are copied onto an inspect helper. Once WatchChange is turned on, the
 * constructor's PropertyChanged handler saves the model through ConfigManager whenever a property
 * without [JsonIgnore] changes. Each prediction toggle, and assigning InspectHelper itself, calls
 * UpdatePredict, so the helper's prediction list always reflects the current toggles.
 */
using CheckLib;
using CheckLib.Config;
using Checker.Lib;
using Checker.Lib.Config;
using Checker.Lib.Extension;
using Checker.Lib.Reactive;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Checker.UI;
/// <summary>
/// Lasting settings are saved under the checkerWindowManagerModel key; runtime-only state is marked [JsonIgnore].
/// </summary>
public class WindowManagerModel : ReactiveModel
{
    //WatchChange用來暫時關閉屬性修改觸發事件
    [JsonIgnore]
    public bool WatchChange { get; set; } = false;

    /// <summary>
    /// Null until assigned. UpdatePredict returns early while it is null, so toggles changed before
    /// then only reach the helper once it is set.
    /// </summary>
    IInspectHelper inspectHelper = null!;
    [JsonIgnore]
    public IInspectHelper InspectHelper
    {
        set
        {
            // Assigning a helper immediately pushes the current toggles onto it. Assigning null
            // skips that step.
            RaiseAndSetIfChanged(ref inspectHelper, value);
            if (inspectHelper is not null)
            {
                UpdatePredict();
            }
        }
        get => inspectHelper;
    }

    bool isChecking;
    [JsonIgnore]
    public bool IsChecking
    {
        get => isChecking;
        set => RaiseAndSetIfChanged(ref isChecking, value);
    }

    bool isGenerating;
    [JsonIgnore]
    public bool IsGenerating
    {
        get => isGenerating;
        set => RaiseAndSetIfChanged(ref isGenerating, value);
    }

    bool referenceTextChanged = false;
    [JsonIgnore]
    public bool ReferenceTextChanged
    {
        get => referenceTextChanged;
        set => RaiseAndSetIfChanged(ref referenceTextChanged, value);
    }

    /// <summary>
    /// placeholder 提示文字, 教另一端文字等字樣
    /// </summary>

    string inputPlaceholderText = "";
    public string InputPlaceholderText
    {
        get => inputPlaceholderText;
        set => RaiseAndSetIfChanged(ref inputPlaceholderText, value);
    }

    /// <summary>
    /// 生成指令執行後的需求
    /// </summary>

    string commandRequirement = "";
    public string CommandRequirement
    {
        get => commandRequirement;
        set => RaiseAndSetIfChanged(ref commandRequirement, value);
    }

    /// <summary>
    /// 生成文字結果
    /// </summary>

    string generatedText = "";
    public string GeneratedText
    {
        get => generatedText;
        set => RaiseAndSetIfChanged(ref generatedText, value);
    }

    /// <summary>
    /// 生成字數
    /// </summary>

    int generateTextLength = 50;
    public int GenerateTextLength
    {
        get => generateTextLength;
        set => RaiseAndSetIfChanged(ref generateTextLength, value);
    }

    /// <summary>
    /// 生成指令
    /// </summary>

    CommandName? generateCommandName = CommandName.Rewrite;
    public CommandName? GenerateCommandName
    {
        set => RaiseAndSetIfChanged(ref generateCommandName, value);
        get { return generateCommandName; }
    }

    bool isPredictPart = true;

    /// <summary>
    /// 是否預測局部意義
    /// </summary>
    public bool IsPredictPart
    {
        get => isPredictPart;
        set
        {
            // UpdatePredict runs on every assignment, even when the value is unchanged, so the
            // helper's list is rebuilt each time.
            RaiseAndSetIfChanged(ref isPredictPart, value);
            UpdatePredict();
        }
    }

    bool isPredictSentence;

    /// <summary>
    /// 是否預測句子意義
    /// </summary>
    public bool IsPredictSentence
    {
        get => isPredictSentence;
        set
        {
            RaiseAndSetIfChanged(ref isPredictSentence, value);
            UpdatePredict();
        }
    }

    bool isPredictParagraph;
    /// <summary>
    /// 是否預測段落意義
    /// </summary>
    public bool IsPredictParagraph
    {
        get => isPredictParagraph;
        set
        {
            RaiseAndSetIfChanged(ref isPredictParagraph, value);
            UpdatePredict();
        }
    }

    bool predictRefrencePrevParagraph = true;
    /// <summary>
    /// 是否加上前面一段當正確文本
    /// </summary>
    public bool PredictRefrencePrevParagraph
    {
        get => predictRefrencePrevParagraph;
        set
        {
            RaiseAndSetIfChanged(ref predictRefrencePrevParagraph, value);
            UpdatePredict();
        }
    }

    public WindowManagerModel()
    {
        // WatchChange is still false here, so these assignments raise events without triggering a
        // save. generateCommandName and predictRefrencePrevParagraph are set through their fields,
        // so they raise no event at all.
        InputPlaceholderText = Lang.获取用户输入内容;
        GenerateTextLength = 50;
        generateCommandName = CommandName.Rewrite;
        predictRefrencePrevParagraph = true;

        this.PropertyChanged += (sender, e) =>
        {
            if (WatchChange && e.PropertyName is not null)
            {
                var p = this.GetType().GetProperty(e.PropertyName);
                // The property is found by reflection from the event's name. Properties carrying
                // [JsonIgnore], including inherited attributes, never cause a save. For example,
                // setting IsChecking never saves, while setting GenerateTextLength to 100 with
                // WatchChange on does.
                if (p is not null && p.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).Any() is false)
                {
                    this.Save();
                }
            }
        };
    }

    /// <summary>
    /// 保存設定檔案
    /// </summary>

    public void Save()
    {
        // The whole model is passed as the value stored under this key.
        ConfigManager.Instance.SaveUserSetting("checkerWindowManagerModel", this);
    }

    /// <summary>
    /// 更新預測設定
    /// </summary>
    public void UpdatePredict()
    {
        if (InspectHelper is null) return;

        // A new empty collection replaces the old one rather than clearing it. Enabled types are
        // then appended in the order Part, Paragraph, Sentence. For example, with Part and
        // Sentence enabled the list is [PredictPart, PredictSentence].
        InspectHelper.NeedPredictType = [];

        if (IsPredictPart)
        {
            InspectHelper.NeedPredictType.Add(CommandName.PredictPart);
        }
        if (IsPredictParagraph)
        {
            InspectHelper.NeedPredictType.Add(CommandName.PredictParagraph);
        }
        if (IsPredictSentence)
        {
            InspectHelper.NeedPredictType.Add(CommandName.PredictSentence);
        }
        // Copied regardless of which prediction types are enabled, even when the list is empty.
        InspectHelper.PredictRefrencePrevParagraph = PredictRefrencePrevParagraph;
    }
}
