using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace VELLERO.CommunicationGrid.dbx.Tests
{
  /// <summary>
  /// Runs the built program as a user does, in a folder of the test's own.</summary>
  internal class Gateway
  {
    /// <summary>
    /// A new temporary folder per instance, also used as the working directory, so relative file
    /// names in arguments resolve there.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("quabemex").FullName;
    public int ReturnCode;
    public string Out;
    public string Err;

    /// <summary>
    /// The user and password of the tests' database, as '-e' prints them.</summary>
    public static readonly string Login = new Share.Logic.Encryption().Encrypt("quabemex");

    public string Run(params string[] args)
    {
      ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true };
      psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QuabeMex.dll"));
      foreach (string sArg in args) psi.ArgumentList.Add(sArg);
      using (Process objProcess = Process.Start(psi))
      {
        // stderr is drained concurrently, since reading the two streams one after the other could
        // block once the unread pipe fills.
        Task<string> tErr = objProcess.StandardError.ReadToEndAsync();
        Out = objProcess.StandardOutput.ReadToEnd();
        Err = tErr.Result;
        objProcess.WaitForExit();
        ReturnCode = objProcess.ExitCode;
      }
      // Returned so a test can feed printed text, such as an '-e' result, back in as input.
      return Out;
    }

    /// <summary>
    /// Writes a file into the folder and returns its name.</summary>
    public string Write(string sName, string sText)
    {
      System.IO.File.WriteAllText(Path.Combine(Folder, sName), sText);
      return sName;
    }

    /// <summary>
    /// Writes a configuration file with the tests' connection string before the given tags.</summary>
    public string Config(string sName, string sTags)
    {
      return Write(sName, "<configuration>\n<connectionstring connect=\"Provider=PostgreSQL OLE DB Provider;Host=localhost;Database=quabemex;Username={user};Password={password}\" user=\""
        + Login + "\" password=\"" + Login + "\"/>\n" + sTags + "\n</configuration>");
    }

    public string Read(string sName)
    {
      return System.IO.File.ReadAllText(Path.Combine(Folder, sName));
    }
  } // end class Gateway
} // end Tests
