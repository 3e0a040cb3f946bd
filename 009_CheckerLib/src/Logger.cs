/*
 * Writes timestamped, level-tagged lines to checker.log under the configured settings folder
 * through one shared Logger instance. All three public Log methods go through Write. LogException
 * first turns the exception and its inner exceptions into a multi-line text block.
 */
using System;
using Checker.Lib.Config;

namespace Checker.Lib
{
	public class Logger
	{
		static public Logger Instance { get; set; } = new Logger();

		public void LogError(string message)
		{
      Write("ERROR", message);
    }

    public void LogException(Exception exception)
		{
      Write("EXCEPTION", Environment.NewLine + CreateExecptionLog(exception));
    }

    public void LogInfo(string message)
		{
      Write("INFO", message);
    }

    /// <summary>
    /// Appends one line to checker.log in the settings folder; a failed write is dropped.
    /// </summary>
    private void Write(string level, string message)
    {
      try
      {
        var folder = ConfigManager.Instance.ConfigSaveRootPath;
        // Creates the folder on every write, so logging works before anything else has created it;
        // exceptions other than the two caught below still propagate.
        Directory.CreateDirectory(folder);
        // Serialises appends from threads that share this instance, so their lines do not
        // interleave.
        lock (this)
        {
          File.AppendAllText(Path.Combine(folder, "checker.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
        }
      }
      catch (IOException)
      {
      }
      catch (UnauthorizedAccessException)
      {
      }
    }

    public string CreateExecptionLog(Exception exception)
    {
      string log = "";

      // Walks from the outermost exception inward; an exception with one inner exception yields
      // two blocks of four labelled lines, each followed by a blank line.
      for (Exception? e = exception; e != null; e = e.InnerException)
      {
        var name = e.GetType().Name;
        var message = e.Message;
        string site = "none";
        if (null != e.TargetSite)
        {
          // The site stays "none" when TargetSite is absent, but becomes empty if its text is
          // null.
          site = e.TargetSite.ToString() ?? "";
        }
        var stack = "none";
        if (null != e.StackTrace)
        {
          stack = e.StackTrace;
        }

        log += $"name    : {name}" + Environment.NewLine;
        log += $"message : {message}" + Environment.NewLine;
        log += $"site    : {site}" + Environment.NewLine;
        log += $"stack   : {stack}" + Environment.NewLine;
        log += Environment.NewLine;
      }
      return log;
    }
  }
}
