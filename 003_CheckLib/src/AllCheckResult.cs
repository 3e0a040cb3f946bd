/*
 * Collects the check results of one run and reports how many there are; the constructor starts
 * with an empty list, so a new instance counts zero.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CheckLib;

/// <summary>
/// 校正メソッドの返却値
/// </summary>
public class AllCheckResult
{
    ///<summary>
    /// チェック結果の詳細情報を格納するリスト
    ///</summary>
    public List<CheckResult> AllCheckResults
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}

    /// <summary>
    /// このメソッドが実行された際のエラー件数を取得する
    ///     ※エラーが検出されなかった場合は0が設定される
    /// </summary>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
	public int GetAllErrorCount()
    {
        // Counts every entry without filtering, so each CheckResult added counts as one error.
        return AllCheckResults.Count;
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public AllCheckResult()
    {
        AllCheckResults = new List<CheckResult>();
    }
}
