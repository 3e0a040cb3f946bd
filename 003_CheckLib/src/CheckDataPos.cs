namespace CheckLib;

/// <summary>
/// ツールチップ作成用の情報を取得する
/// </summary>
public class CheckDataPos
{
    /// <summary>
    /// ツールチップ作成を開始するIndex
    /// </summary>
    public int? IndexBegin { get; set; } = null;

    /// <summary>
    /// ツールチップ作成を終了するIndex
    /// </summary>
    public int? IndexEnd { get; set; } = null;

    /// <summary>
    /// This is a shallow copy. The fields are nullable ints, so the copy can be changed without
    /// affecting the original.
    /// </summary>
    public CheckDataPos Clone()
    {
        return (CheckDataPos)this.MemberwiseClone();
    }
}
