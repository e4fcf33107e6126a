namespace VELLERO.CommunicationGrid.Share.Data
{
  /// <summary>
  /// File functions of the Grid programs.</summary>
  public static class File
  {
    /// <summary>
    /// Returns <c>'true'</c> if the file exists.</summary>
    public static bool Exists(string path)
    {
      return System.IO.File.Exists(path);
    }

    /// <summary>
    /// Creates an empty temporary file and returns its name.</summary>
    public static string GetTempFileName()
    {
      return System.IO.Path.GetTempFileName();
    }

    /// <summary>
    /// Deletes the file.</summary>
    public static void Delete(string path)
    {
      System.IO.File.Delete(path);
    }

    /// <summary>
    /// Returns the folder of a path.</summary>
    public static string GetDirectoryName(string path)
    {
      return System.IO.Path.GetDirectoryName(path);
    }
  } // end class File
} // end Data
