using System;


namespace CheckLib;

/// <summary>
/// チェック結果文字情報を取りまとめるクラス
/// </summary>
public class RuleInfo
{

    /// <summary>
    /// ルールＩＤ。ログ用
    /// </summary>
    public string? ID { get; set; } = null;
    /// <summary>
    /// 名称。件名
    /// </summary>
    public string? Name { get; set; } = null;
    /// <summary>
    /// 概要説明
    /// </summary>
    public string? Description { get; set; } = null;
    /// <summary>
    /// エラーレベル。重要tかそれ以外かを表す
    /// </summary>
    public string? ErrorLevel { get; set; } = null;
    /// <summary>
    /// ルールのバージョン
    /// </summary>
    public string? Version { get; set; } = null;
    /// <summary>
    /// 校正が実行された言語
    /// </summary>
    public string? LanguageId { get; set; } = null;
}
