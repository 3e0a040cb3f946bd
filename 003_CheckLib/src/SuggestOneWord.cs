/*
 * Describes one suggested replacement string together with the format its text is in.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace CheckLib;

/// <summary>
/// カタカナ語置き換え辞書
/// </summary>
public class SuggestOneWord
{
    public SuggestOneWord()
    {
        // Format defaults to TEXT, so Word counts as plain text unless Format is set.
        Format = WORD_FORMAT.TEXT;
    }

    /// <summary>
    /// 置き換えを挿入する文字列
    /// </summary>
    public string? Word
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}


    /// <summary>
	/// 置き換えを挿入する文字列形式<br />
	/// Word文字列のフォーマット TEXT/HTML
	/// </summary>
	public WORD_FORMAT Format
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
}
