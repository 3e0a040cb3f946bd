/*
 * Stores one app-disable entry (an executable path, a name, a start time and a duration), and
 * IsDisableNow decides whether the current local time lies inside that window.
 */
using System;
using System.Text.Json;
using Checker.Lib;

namespace Checker.Lib.Config;

/// <summary>禁用App</summary>
public class DisableApp
{
    private string? _ExeFilePath;
    private string? _AppName;
    private DateTime? _DisableTime;
    private TimeSpan? _DisableDuration;

    public string? ExeFilePath
    {
        get => _ExeFilePath;
        set => _ExeFilePath = value;
    }
    /// <summary>禁软件的名字</summary>
    public string? AppName
    {
        get => _AppName;
        set => _AppName = value;
    }

    /// <summary>禁用开始时间</summary>
    public DateTime? DisableTime
    {
        get => _DisableTime;
        set => _DisableTime = value;
    }
    /// <summary>禁用持续时间</summary>
    public TimeSpan? DisableDuration
    {
        get => _DisableDuration;
        set => _DisableDuration = value;
    }

    /// <summary>
    /// Returns true only when both times are set, the start has passed and start plus duration is
    /// still ahead. For example, start 10:00 with a 2 h duration at now 11:00 gives an end of
    /// 12:00, so true, while now 12:30 gives false.
    /// </summary>
    public bool IsDisableNow()
    {
        if (DisableTime == null)
        {
            return false;
        }
        if (DisableDuration == null)
        {
            return false;
        }
        if (DisableTime!.Value < DateTime.Now)
        {
            var endtime = DisableTime + DisableDuration;
            if (endtime == null)
            {
                return false;
            }
            return endtime.Value > DateTime.Now;
        }
        return false;
    }
}
