/*
 * Groups suggested replacement words with a frequency and a message; every property starts as
 * null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace CheckLib;

public class SuggestWord
{
    public SuggestOneWord[]? Words
    {
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	} = null;

	/// <summary>
	/// Nullable with no initializer, so an unset frequency stays null rather than 0.
	/// </summary>
	public int? Frequency
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
	public string? Message
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}
}
