namespace VELLERO.CommunicationGrid.Share.Data
{
  /// <summary>
  /// File functions of the Grid programs.</summary>
  public static class File
  {
    public static bool Exists(string path)
    {
      return System.IO.File.Exists(path);
    }

    public static string GetTempFileName()
    {
      return System.IO.Path.GetTempFileName();
    }

    public static void Delete(string path)
    {
      System.IO.File.Delete(path);
    }

    public static string GetDirectoryName(string path)
    {
      return System.IO.Path.GetDirectoryName(path);
    }
  } // end class File
} // end Data
