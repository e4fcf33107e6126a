/*
 * Checks the program's command line: the help text, the encrypt switch, the error messages that
 * end with return code 1, and how numbered switches take their values. Most tests start the built
 * program through Gateway and read its return code, standard output and standard error. The last
 * two tests build Logic.Command directly, and one of them passes it on to Logic.Configuration.
 */
using Xunit;

namespace VELLERO.CommunicationGrid.dbx.Tests
{
  public class CommandTests
  {
    [Fact]
    public void HelpIsShownForHelpSwitchAndNoArguments()
    {
      Gateway objRun = new Gateway();
      // Help is expected both for --help and for an empty argument list. One Gateway serves both
      // runs, because each Run overwrites ReturnCode, Out and Err.
      foreach (string[] args in new[] { new[] { "--help" }, new string[0] })
      {
        objRun.Run(args);
        Assert.Equal(0, objRun.ReturnCode);
        Assert.Contains("QuabeMex v", objRun.Out);
        Assert.Contains("Database to Grid Gateway", objRun.Out);
        Assert.Contains("-c|--config Filename", objRun.Out);
      }
    }

    [Fact]
    public void EncryptedUserAndPasswordAreDecryptedIntoConnectString()
    {
      Gateway objRun = new Gateway();
      // The short -e and long --encrypt forms both print the encrypted text. Trim drops the line
      // end so the text can go into an XML attribute.
      string sUser = objRun.Run("-e", "reader").Trim();
      Assert.Equal(0, objRun.ReturnCode);
      string sPassword = objRun.Run("--encrypt", "s3cret pass").Trim();
      Assert.NotEqual("s3cret pass", sPassword);

      // The {user} and {password} placeholders in connect are expected to be filled with the
      // decrypted user and password attributes.
      string sConfig = objRun.Write("c.xml", "<configuration><connectionstring connect=\"Host=h;Username={user};Password={password}\" user=\"" + sUser
        + "\" password=\"" + sPassword + "\"/><sql>SELECT 1</sql><output name=\"o.xml\"/><dataset name=\"d\"/><table name=\"t\"/><column name=\"c\"/></configuration>");
      // The path is joined with Folder because Configuration is built in the test process, not in
      // the program's working folder.
      Logic.Configuration objConfig = new Logic.Configuration(new Logic.Command(new[] { "-c", System.IO.Path.Combine(objRun.Folder, sConfig) }));
      Assert.False(objConfig.IsError);
      Assert.Equal("Host=h;Username=reader;Password=s3cret pass", objConfig.Connect);
    }

    [Fact]
    public void CommandLineErrorsReturnOne()
    {
      Gateway objRun = new Gateway();
      string sConfig = objRun.Write("c.xml", "<configuration/>");
      // Each argument list pairs by index with the message in sMessages. StartsWith allows more
      // error lines to follow the first one.
      string[][] args = {
        new[] { "-c" }, new[] { "-c", "nope.xml" }, new[] { "-c", sConfig, "--verbose", "-c", sConfig },
        new[] { "-c", sConfig, "-x" }, new[] { "stray" }, new[] { "-c", sConfig, "-p1", "n" } };
      string[] sMessages = {
        "Error: Missing configration file name.", "Error: Config File nope.xml does not exist.", "Error: Duplicate switch found: -c",
        "Error: Invalid switch found: -x", "Error: No switches found.", "Error: No value specified in switch parameter." };
      for (int i = 0; i < args.Length; i++)
      {
        objRun.Run(args[i]);
        Assert.Equal(1, objRun.ReturnCode);
        Assert.StartsWith(sMessages[i], objRun.Err);
      }
    }

    [Fact]
    public void NumberedSwitchesAreToldApartFromVerboseAndTakeTheNextArgumentAsValue()
    {
      // In this example -v alone is the verbose switch, while -v1 takes "-5" as its value. Pairs 1
      // and 2 give ParameterCount 2. The empty value after --value2 is what raises the error.
      Logic.Command objCommand = new Logic.Command(new[] { "-v", "-e", "x", "-p1", "n", "-v1", "-5", "--parameter2", "m", "--value2", "" });
      Assert.True(objCommand.IsVerbose);
      Assert.Equal(2, objCommand.ParameterCount);
      Assert.Equal("-5", objCommand.Value(1));
      Assert.Equal("m", objCommand.Parameter(2));
      Assert.True(objCommand.IsError);
      Assert.Equal("Error: No value specified in switch parameter.", objCommand.ErrorText);
    }
  } // end class CommandTests
} // end Tests
