using System;

namespace VELLERO.CommunicationGrid.Share.Output
{
  /// <summary>
  /// Appends the messages of a Grid program to a log file.</summary>
  public class Logfile
  {
    /// <summary>
    /// The kinds of log message.</summary>
    public enum logtype_enum { lInfo, lErr_Critical };
    private string sFilename;

    /// <summary>
    /// Constructor for the 'Logfile' object; nothing is written until <c>LogToFile</c>.</summary>
    /// <param name="filename">
    /// Log file name.</param>
    public Logfile(string filename)
    {
      sFilename = filename;
    }

    /// <summary>
    /// Appends one line with date and time, type and text.</summary>
    public void LogToFile(string text, logtype_enum type)
    {
      System.IO.File.AppendAllText(sFilename, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + type + "\t" + text + Environment.NewLine);
    }
  } // end class Logfile
} // end Output
