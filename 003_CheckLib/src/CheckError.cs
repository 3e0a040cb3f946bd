/*
 * Pairs a numeric error code with an optional message. Only the code decides success; the message
 * is just carried along and printed.
 */
using System;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;


namespace CheckLib;


/// <summary>
/// エラーの内容
/// </summary>
[Serializable]
public class CheckError
{
    /// <summary>
    /// エラーコード
    /// </summary>
	public int ErrorCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
    /// <summary>
    /// エラーメッセージ
    /// </summary>
	public string? Message
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public CheckError(int errorCode, string? message)
    {
        ErrorCode = errorCode;
        Message = message;
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsNoError()
    {
        // Only the code is compared, so any error with code 0 counts as no error, whatever its
        // message.
        if (ErrorCode == CheckErrorMessage.NoError.ErrorCode)
        {
            return true;
        }
        return false;
    }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override string ToString()
    {
        // A null message prints as nothing, e.g. code 7 with no message gives "7:".
        return $"{ErrorCode}:{Message}";
    }
}
