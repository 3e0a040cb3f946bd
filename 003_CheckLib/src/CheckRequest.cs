/*
 * Carries the input of one check request: the text to check, a hash string for it, and the command
 * names of the checks to apply.
 */
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace CheckLib;

/// <summary>
/// 校正実行パラメータ
/// </summary>
public class CheckRequest : RequestBase
{
    /// <summary>
    /// 校正したいテキスト文字列<br/>
    ///     ２０万文字の入力を上限とする<br/>
    ///     当社が保存することはない<br/>
    ///     ※現在は機能的には文書を送信しないが、VIPコース以外は契約書や申請書等半永久的に保存されるデータの作成は禁止している<br/>
    /// </summary>
	public string? Text
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	} = null;


	///<summary>
	/// Text文字列を管理するため、Text文字列のMD5を取っておく
	///</summary>
	public string? TextMD5
	{
		// Only stored here; nothing in this class computes it or compares it with Text.
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	} = null;

	/// <summary>
	/// ツールによる校正は本来的には性能が低く校正漏れが多く起きてしまい校正の結果に責任が持てない<br />
	/// これを防ぐことと、誤検出が起きてしまい校正者が間違ってページの中に埋もれた誤記を見逃さないようにするため<br />
	/// チェックに使う校正名はクライアントから指定して条件数を絞り込ませる<br />
	/// 校正名の指定無しはエラーとなる
	/// </summary>
	public CommandName[]? CheckCommandNames
	{
		// Left null unless set; this class itself does not check that any names are present.
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
}
