using System;
using System.IO;
using System.Reflection;

namespace Siemens.Simit.Logging
{
  /// <summary>
  /// Simple logging framework.
  /// </summary>
  public class Log
  {
    /// <summary>
    /// Created lazily on first access. There is no locking, so concurrent first access may create
    /// more than one logger.
    /// </summary>
    static Basic basic;
    /// <summary>
    /// Creates a basic logger.
    /// </summary>
    /// <returns>A basic logger</returns>
    public static Basic Basic
    {
      get
      {
        if (basic == null)
          basic = new Basic();
        return basic;
      }
    }

  }

  /// <summary>
  /// A basic logger
  /// </summary>
  public class Basic
  {
    private string m_logPath = string.Empty;

    private bool LogWriteable;

    /// <summary>
    /// Each logger instance recreates HWCNExport.log next to the executable. The file starts with a
    /// timestamp line and earlier content is deleted. If that fails, all later writes are skipped.
    /// </summary>
    public Basic()
    {
      try
      {
        // The path depends on the assembly location, not the current directory.
        m_logPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "HWCNExport.log";
        if (File.Exists(m_logPath)) File.Delete(m_logPath);
        using (StreamWriter w = File.CreateText(m_logPath))
        {
          w.WriteLine(DateTime.Now.ToString());
        }
        LogWriteable = true;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine("HWCNExport, " + e.Message);
        LogWriteable = false;
      }
    }

    /// <summary>
    /// The file is opened and closed on every message, so the log stays readable while the tool
    /// runs. A write failure is printed to the console and not rethrown.
    /// </summary>
    private void DoWrite(string message)
    {
      if (!LogWriteable)
        return;

      try
      {
        Console.WriteLine(message);

        using (StreamWriter w = File.AppendText(m_logPath))
        {
          w.WriteLine(message);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }
    /// <summary>
    /// Log verbose message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="unused"></param>
    public void Verb(string message, bool unused)
    {
      DoWrite(message);
    }

    /// <summary>
    /// Log verbose exception
    /// </summary>
    /// <param name="e"></param>
    /// <param name="unused"></param>
    public void Verb(Exception e, bool unused)
    {
      DoWrite("" + e);
    }

    /// <summary>
    /// Log parameterized verbose message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="unused"></param>
    public void Verb(string message, string par1, bool unused)
    {
      // The message is a composite format string. A literal brace in it makes string.Format throw,
      // and that exception reaches the caller.
      string output = string.Format(message, par1);
      DoWrite(output);
    }

    /// <summary>
    /// Log parameterized verbose message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="par2"></param>
    /// <param name="unused"></param>
    public void Verb(string message, string par1, string par2, bool unused)
    {
      string output = string.Format(message, par1, par2);
      DoWrite(output);
    }

    /// <summary>
    /// Log error message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="unused"></param>
    public void Err(string message, bool unused)
    {
      DoWrite(message);
    }
    /// <summary>
    /// Log error exception
    /// </summary>
    /// <param name="e"></param>
    /// <param name="unused"></param>
    public void Err(Exception e, bool unused)
    {
      DoWrite("" + e);
    }

    /// <summary>
    /// Log parameterized error message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="unused"></param>
    public void Err(string message, string par1, bool unused)
    {
      string output = string.Format(message, par1);
      DoWrite(output);
    }

    /// <summary>
    /// Log parameterized error message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="par2"></param>
    /// <param name="unused"></param>
    public void Err(string message, string par1, string par2, bool unused)
    {
      string output = string.Format(message, par1, par2);
      DoWrite(output);
    }

    /// <summary>
    /// Log warn message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="unused"></param>
    public void Warn(string message, bool unused = false)
    {
      DoWrite(message);
    }

    /// <summary>
    /// Log warn exception
    /// </summary>
    /// <param name="e"></param>
    /// <param name="unused"></param>
    public void Warn(Exception e, bool unused = false)
    {
      DoWrite("" + e);
    }

    /// <summary>
    /// Log parameterized warn message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="unused"></param>
    public void Warn(string message, string par1, bool unused = false)
    {
      string output = string.Format(message, par1);
      DoWrite(output);
    }

    /// <summary>
    /// Log parameterized warn message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="par1"></param>
    /// <param name="par2"></param>
    /// <param name="unused"></param>
    public void Warn(string message, string par1, string par2, bool unused)
    {
      string output = string.Format(message, par1, par2);
      DoWrite(output);
    }
  }
}
