/*
 * Defines the response envelopes. Each pairs a return value with a CheckError, and each starts
 * with the shared NoError instance and a default return value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace CheckLib;

/// <summary>
/// Non-generic counterpart of CheckResponse&lt;T&gt;, fixed to AllCheckResult.
/// </summary>
public class CheckResponseAllCheckResult
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CheckResponseAllCheckResult() {
		Error = CheckErrorMessage.NoError;
	}

	/// <summary>
	/// エラー無しならnullがはいる。それ意外は過去の互換性のため
	/// </summary>
	public AllCheckResult? ReturnValue
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
	public CheckError Error
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
}

public class CheckResponse<T>
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CheckResponse()
    {
        Error = CheckErrorMessage.NoError;
    }
	/// <summary>
	/// エラー無しならnullがはいる。それ意外は過去の互換性のため
	/// </summary>
	public T? ReturnValue
	{
		// For a value-type T, T? here is just T, so an unset ReturnValue is default(T), e.g. 0 for
		// int, not null.
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
	public CheckError Error
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
}
