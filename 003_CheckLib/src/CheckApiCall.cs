/*
 * Runs a function and wraps either its value or any exception it throws in a CheckResponse.
 */
using System;
using System.Runtime.CompilerServices;
namespace CheckLib;

public class CheckApiCall
{
    public static NLog.Logger? Logger
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get;
		[MethodImpl(MethodImplOptions.NoInlining)]
		set;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static CheckResponse<T> Call<T>(Func<CheckResponse<T>, T> func)
    {
        // Starts as NoError and is passed to func, which may set its own Error. A null func yields
        // ReturnValue at its default.
        CheckResponse<T> result = new();
        try
        {
            if (func != null)
            {
                result.ReturnValue = func(result);
            }
        }
        catch (Exception ex)
        {
            // A copy of the shared Exception error, so each response keeps its own message.
            result.Error = new CheckError(CheckErrorMessage.Exception.ErrorCode, CheckErrorMessage.Exception.Message);
            result.Error.Message = ex.Message;
            // Skipped while the static Logger is unset; the response carries code 1 either way.
            Logger?.Error(ex);
        }
        return result;
    }

}
