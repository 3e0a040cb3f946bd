/*
 * Defines the predefined errors as shared static CheckError instances, each fixing a numeric code
 * and a Japanese user-facing message. CheckResponse starts with NoError, CheckError.IsNoError
 * compares against its code 0, and CheckApiCall copies the Exception entry's code 1 when a call
 * throws. The fields are readonly, but CheckError's setters are public, so changing one of these
 * objects changes it for every response holding it. The codes shown skip 4, 9, 10 and 16.
 */
namespace CheckLib;

using System;

/// <summary>
/// エラーメッセージ
/// </summary>
public static class CheckErrorMessage
{
    /// <summary>
    /// エラー無し
    /// </summary>
    public static readonly CheckError NoError = new CheckError(0, "エラー無し");

    /// <summary>
    /// 例外発生
    /// </summary>
    public static readonly CheckError Exception = new CheckError(1, "");

    /// <summary>
    /// アクセストークンが不正です。
    /// </summary>
    public static readonly CheckError AccessTokenError = new CheckError(2, "アクセストークンが不正です。");

    /// <summary>
    /// テキストが無い
    /// </summary>
    public static readonly CheckError NoText = new CheckError(3, "テキストが無い");
    /// <summary>
    /// Code 5 reports invalid input parameters, such as a text with too many characters.
    /// </summary>
    public static readonly CheckError ParamError = new CheckError(5, "入力が不正です。文字数が多すぎる等パラメータに問題があります。");
    public static readonly CheckError UnknownError = new CheckError(6, "不明なエラー");

    /// <summary>
    /// サーバーへのリクエストに失敗しました
    /// </summary>
    public static readonly CheckError RequestError = new CheckError(7, "サーバーへのリクエストに失敗しました");
    /// <summary>
    /// Code 8 reports a failure on the server side and asks the user to retry after a while, unlike
    /// code 7, where the request to the server itself failed.
    /// </summary>
    public static readonly CheckError ServerError = new CheckError(8, "サーバーエラーのため処理できませんでした。少し広いてからリトライしてください。 lgtme");

    /// <summary>
    /// 存在しないAPIです。
    /// </summary>
    public static readonly CheckError NotFoundError = new CheckError(11, "存在しないAPIです。");

    /// <summary>
    /// ログインしていないか、利用時間を超えています。もう一度ログインして下さい
    /// </summary>
    public static readonly CheckError LoginError = new CheckError(12, "ログインしていないか、利用時間を超えています。もう一度ログインして下さい");

    /// <summary>
    /// ログインしていないか、利用時間を超えています。もう一度ログインして下さい
    /// </summary>
    public static readonly CheckError LoginAgain = new CheckError(13, "ログインしていないか、利用時間を超えています。もう一度ログインして下さい");
    
    /// <summary>
    /// VIPコースが終了しています。
    /// </summary>
    public static readonly CheckError VipEnd = new CheckError(14, "VIPコースが終了しています。");

    /// <summary>
    /// Freeコースは開封直後の文書しか校正できません<br />
    ///     文書の開封後10分以内に校正する<br />
    /// 　・　すべての文書校正を続ける場合は、VIPコースに契約します<br />
    /// 　・　開封直後の文書だけを校正したいときは、10分以内に校正ください
    /// </summary>
    public static readonly CheckError UpToLimit = new CheckError(15, "Freeコースは開封直後の文書しか校正できません\r\n    文書の開封後10分以内に校正する\r\n　・　すべての文書校正を続ける場合は、VIPコースに契約します\r\n　・　開封直後の文書だけを校正したいときは、10分以内に校正ください");

    /// <summary>
    /// サーバーで何らかの障害が発生しました。少し時間が経ってからもう一度ログインしてください。
    /// </summary>
    public static readonly CheckError LoginCallbackError = new CheckError(17, "サーバーで何らかの障害が発生しました。少し時間が経ってからもう一度ログインしてください。");

    /// <summary>
    /// Codes 18 to 26 cover registration and sign-in: an already registered e-mail, an invalid user
    /// name, a short password, two verification-code problems, an unknown user, a failed captcha,
    /// too many failed attempts and an e-mail address that is not accepted.
    /// </summary>
    public static readonly CheckError UserExist = new CheckError(18, "すでにそのメールアドレスは登録されています。");

    public static readonly CheckError UserNameError = new CheckError(19, "ユーザー名の文字が短すぎます。記号は含められません。");

    public static readonly CheckError PasswordShortError = new CheckError(20, "パスワードの文字列が短過ぎます。");

    public static readonly CheckError VerificationCodeError = new CheckError(21, "認証番号が間違っています。");

    public static readonly CheckError VerificationCodeSendedError = new CheckError(22, "認証番号確認メールを送信中です。Mailの受信設定を確認してください。一斉メールは弾かれる場合があります。lgtme");

    public static readonly CheckError NoUserError = new CheckError(23, "ユーザーが存在しません。");

    public static readonly CheckError CaptchaError = new CheckError(24, "認証に失敗しました。リトライしてください。");

    /// <summary>
    /// Unlike codes 12 and 13, code 25 asks the user to wait rather than to log in again.
    /// </summary>
    public static readonly CheckError TooManyAttempts = new CheckError(25, "ログインエラーが繰り返されたためしばらく利用が出来ません。ご迷惑をおかけしますがしばらくお待ち下さい。");

    public static readonly CheckError AvailableEmail = new CheckError(26, "指定されたEメールは利用できません。PCのメールでご利用ください。また、proofapp.exampleでの登録を推奨します。因みに違うメールで登録したりproofnet.example経由で使うと、色々不便になるので、反対のユーザーリストへのメルマガ配信は停止しています。");
}
