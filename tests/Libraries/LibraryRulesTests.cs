/*
 * Unit tests pin the library rules: sentence-boundary chunking and cutting, check-result snippet,
 * insert and clone behaviour, error messages from failed calls, JSON merging and config loading,
 * the good-word dictionary, input history, disable windows, command settings and ReactiveModel
 * notifications. Most need no running app; tests that write files use unique or temp names next to
 * the assembly or in the config folder and delete them in finally blocks.
 */
using System.Collections.ObjectModel;
using Checker.Lib.Config;
using Checker.Lib.Reactive;
using CheckLib;
using CheckLib.Checker;
using Xunit;

namespace Tests.Libraries;

public class SentenceTests
{
    [Fact]
    public void SplitCheckTextCutsAtTheLastSentenceEndInsideEachChunk()
    {
        // With a limit of 6, "一二三。四五六" is cut after its 。 at index 3; "四五六七八。" is exactly 6 and
        // kept whole; "九十" is the remainder.
        var blocks = Sentence.SplitCheckText("一二三。四五六七八。九十", 6);
        Assert.Equal(["一二三。", "四五六七八。", "九十"], blocks);
        // Without a sentence end, a comma is the cut; without either, the chunk is cut hard.
        Assert.Equal(["ab,", "cdef", "g"], Sentence.SplitCheckText("ab,cdefg", 4));
        // Joining the chunks gives the input back, so no character is lost or repeated.
        Assert.Equal("一二三。四五六七八。九十", string.Concat(blocks));
    }

    [Fact]
    public void PrefixAndLastCutsKeepWholeSentences()
    {
        // The last 6 characters are "话。第二句。"; the cut moves past the first sentence end, leaving
        // "第二句。".
        Assert.Equal("第二句。", Sentence.GetTextPrev("第一句话。第二句。", 6));
        // Without a sentence end the plain last 6 characters are returned.
        Assert.Equal("abcdef", Sentence.GetTextPrev("xxabcdef", 6));
        // The first 6 characters "第一句。第二" are cut back to after the 。, giving "第一句。"; input
        // shorter than the limit comes back whole.
        Assert.Equal("第一句。", Sentence.GetTextFirst("第一句。第二句话。", 6));
        Assert.Equal("short", Sentence.GetTextFirst("short", 6));
    }
}

public class CheckResultTests
{
    [Fact]
    public void ExpandSnippetAddsThreeCharactersEachSideWithinTheLine()
    {
        // Index 6 is Q; three characters each side give 3..9 inclusive, "xyzQuvw", and the newline
        // at index 2 would stop the left side at 3 anyway.
        var result = new CheckResult { Pos = new CheckDataPos { IndexBegin = 6, IndexEnd = 6 } };
        result.ExpandSnippet("ab\nxyzQuvwst");
        Assert.Equal("xyzQuvw", result.WrongSnippet);
        Assert.Equal(3, result.PosSnippet.IndexBegin);
        Assert.Equal(9, result.PosSnippet.IndexEnd);
    }

    [Fact]
    public void GetInsertTextSplitsTheWrongTextAtTheInsertIndex()
    {
        var result = new CheckResult
        {
            ActionType = ActionType.Insert,
            Wrong = "abcd",
            Pos = new CheckDataPos { IndexBegin = 10, IndexEnd = 13 },
            IndexInsert = 12,
            SuggestList = [new SuggestWord { Words = [new SuggestOneWord { Word = "X" }] }],
        };
        // The insert index 12 is 2 past IndexBegin 10, so "abcd" splits as "ab" and "cd" around
        // the first suggestion "X".
        Assert.Equal(["ab", "X", "cd"], result.GetInsertText());
        result.ActionType = ActionType.Replace;
        // Only Insert results produce the three parts; any other action gives null.
        Assert.Null(result.GetInsertText());
    }

    [Fact]
    public void DeepCloneCopiesPositionsSuggestionsAndRule()
    {
        var result = new CheckResult
        {
            Pos = new CheckDataPos { IndexBegin = 1, IndexEnd = 2 },
            SuggestList = [new SuggestWord { Words = [new SuggestOneWord { Word = "X" }] }],
            RuleInfo = new RuleInfo { Name = "rule" },
        };
        // Changes to the clone's position, suggestion and rule must not reach the original, shown
        // by the three checks below.
        var clone = result.DeepClone();
        clone.Pos.IndexBegin = 7;
        clone.SuggestList[0].Words[0].Word = "Y";
        clone.RuleInfo.Name = "other";
        Assert.Equal(1, result.Pos.IndexBegin);
        Assert.Equal("X", result.SuggestList[0].Words[0].Word);
        Assert.Equal("rule", result.RuleInfo.Name);
    }
}

public class CheckErrorTests
{
    [Fact]
    public void EachFailedCallKeepsItsOwnMessageAndEachCodeItsOwnText()
    {
        // A throwing call comes back as a result whose Error carries code 1 and that exception's
        // message.
        var first = CheckApiCall.Call<int>(_ => throw new Exception("first"));
        var second = CheckApiCall.Call<int>(_ => throw new Exception("second"));
        Assert.Equal((1, "first", "second"), (first.Error.ErrorCode, first.Error.Message, second.Error.Message));
        Assert.NotEqual(CheckErrorMessage.VerificationCodeSendedError.Message, CheckErrorMessage.NoUserError.Message);
    }
}

public class CheckJsonTests
{
    [Fact]
    public void MergeKeepsOriginalKeysAndTakesNewValues()
    {
        // The second object's b (3) replaces the first's, a is kept and c is added.
        var merged = CheckJson.Deserialize<Dictionary<string, int>>(CheckJson.SimpleObjectMerge("{\"a\":1,\"b\":2}", "{\"b\":3,\"c\":4}"));
        Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 3, ["c"] = 4 }, merged);
    }

    [Fact]
    public void LoadConfigFileMergesTheDevelopmentFileOnlyInDevelopment()
    {
        var folder = Path.GetDirectoryName(typeof(CheckJson).Assembly.Location)!;
        var name = "LoadConfigTest" + Guid.NewGuid().ToString("N");
        // With no config file for the name, loading throws.
        Assert.Throws<Exception>(() => CheckJson.LoadConfigFile(false, name));
        // Files are named <name>.CheckConfig.json and <name>.CheckConfig.Development.json beside
        // the assembly; the Guid keeps the name unique.
        File.WriteAllText(Path.Combine(folder, name + ".CheckConfig.json"), "{\"a\":1,\"b\":2}");
        File.WriteAllText(Path.Combine(folder, name + ".CheckConfig.Development.json"), "{\"b\":5}");
        try
        {
            Assert.Equal(2, CheckJson.Deserialize<Dictionary<string, int>>(CheckJson.LoadConfigFile(false, name))!["b"]);
            // Only the development load merges the second file, so b is 5 there and 2 otherwise.
            Assert.Equal(5, CheckJson.Deserialize<Dictionary<string, int>>(CheckJson.LoadConfigFile(true, name))!["b"]);
        }
        finally
        {
            File.Delete(Path.Combine(folder, name + ".CheckConfig.json"));
            File.Delete(Path.Combine(folder, name + ".CheckConfig.Development.json"));
        }
    }

    [Fact]
    public void EnumsTravelAsNames()
    {
        var json = CheckJson.Serialize(new CheckResult { ActionType = ActionType.Delete });
        // The enum is written as its name, not a number, and reads back to the same value.
        Assert.Contains("\"Delete\"", json);
        Assert.Equal(ActionType.Delete, CheckJson.Deserialize<CheckResult>(json)!.ActionType);
    }
}

public class WordDictTests
{
    [Fact]
    public void GoodWordsAreAddedSavedAndLoadedAgain()
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "旧词\r\n");
            // Clearing the shared manager's dictionary before and after keeps other tests' words
            // out of this one and this file's words out of theirs.
            DictManager.Instance.GoodWordDict = null;
            DictManager.Instance.SetDictConfig(new DictConfig { GoodWordDictFileName = file });
            DictManager.Instance.AddGoodWord("新词");
            DictManager.Instance.SaveGoodWord();

            // A separate WordDict loads the saved file, so the check covers what reached disk,
            // including the existing CRLF line.
            var dict = new WordDict();
            dict.LoadFromFile(file);
            Assert.True(dict.HasWord("旧词"));
            Assert.True(dict.HasWord("新词"));
            Assert.False(dict.HasWord("别的"));
        }
        finally
        {
            DictManager.Instance.GoodWordDict = null;
            File.Delete(file);
        }
    }
}

public class ConfigRulesTests
{
    [Fact]
    public void InputHistoryPutsTheNewestFirstWithoutRepeatsAndKeepsFifty()
    {
        // The unique key gives its own history file, ConfigSaveRootPath/InputHistory/<key>.json,
        // deleted in finally.
        var key = "test" + Guid.NewGuid().ToString("N");
        try
        {
            for (int i = 0; i < 52; i++)
            {
                ConfigManager.Instance.AddInputHistory(key, "v" + i);
            }
            // After v0 to v51 only the newest 50 (v2 to v51) remain; adding v40 again moves it to
            // the front without a duplicate, and v1 is gone.
            ConfigManager.Instance.AddInputHistory(key, "v40");
            var histories = ConfigManager.Instance.GetInputHistories(key)!;
            Assert.Equal(50, histories.Count);
            Assert.Equal("v40", histories[0].Value);
            Assert.Single(histories, h => h.Value == "v40");
            Assert.DoesNotContain(histories, h => h.Value == "v1");
        }
        finally
        {
            File.Delete(Path.Combine(ConfigManager.Instance.ConfigSaveRootPath, "InputHistory", key + ".json"));
        }
    }

    [Fact]
    public void DisableAppHoldsOnlyInsideItsWindow()
    {
        // A default entry is not disabled; only a start in the past with its end still ahead
        // counts, so an ended or future window does not.
        Assert.False(new DisableApp().IsDisableNow());
        Assert.True(new DisableApp { DisableTime = DateTime.Now.AddMinutes(-1), DisableDuration = TimeSpan.FromHours(1) }.IsDisableNow());
        Assert.False(new DisableApp { DisableTime = DateTime.Now.AddHours(-2), DisableDuration = TimeSpan.FromHours(1) }.IsDisableNow());
        Assert.False(new DisableApp { DisableTime = DateTime.Now.AddMinutes(5), DisableDuration = TimeSpan.FromHours(1) }.IsDisableNow());
    }

    [Fact]
    public void EveryCommandHasItsSetting()
    {
        foreach (var name in Enum.GetValues<CommandName>())
        {
            Assert.Equal(name, CommandSettings.GetCommandSetting(name).CommandName);
        }
        Assert.Equal(CommandType.Check, CommandSettings.GetCommandSetting(CommandName.CheckText).CommandType);
        // A value outside the enum throws ArgumentException.
        Assert.Throws<ArgumentException>(() => CommandSettings.GetCommandSetting((CommandName)(-1)));
    }
}

public class ReactiveModelTests
{
    private class Model : ReactiveModel
    {
        private ComboxNameValue<int>? selected;
        private string? name;
        public string? Name { get => name; set => RaiseAndSetIfChanged(ref name, value); }
        public ObservableCollection<ComboxNameValue<int>> List { get; } = [new() { Value = 1 }, new() { Value = 2 }];

        public ComboxNameValue<int>? Selected
        {
            get => selected;
            // Passing the list makes the setter store the list item whose Value matches, not the
            // object given.
            set => RaiseAndSetIfChanged(ref selected, value, List);
        }
    }

    [Fact]
    public void ComboSetterTakesTheListItemWithTheSameValue()
    {
        var model = new Model();
        var raised = new List<string?>();
        model.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        // Value 2 resolves to the second list item, the same instance.
        model.Selected = new ComboxNameValue<int> { Value = 2 };
        Assert.Same(model.List[1], model.Selected);
        // No item has value 9, so the selection stays on the second item and no notification is
        // raised, as the expected event list shows.
        model.Selected = new ComboxNameValue<int> { Value = 9 };
        Assert.Same(model.List[1], model.Selected);
        model.Selected = null;
        Assert.Null(model.Selected);
        // A plain property notifies only when its value changes.
        model.Name = "a";
        model.Name = "a";
        // Two notifications for Selected (value 2 and null) and one for Name, the repeat "a"
        // raising nothing.
        Assert.Equal(["Selected", "Selected", "Name"], raised);
    }
}
