/*
 * Runs the program on configuration files in which each case drops or breaks one tag. Each run is
 * expected to end with return code 1, the case's own error line, and then the general output-file
 * error.
 */
using Xunit;

namespace VELLERO.CommunicationGrid.dbx.Tests
{
  public class ConfigurationTests
  {
    /// <summary>
    /// These five constants make up a configuration that passes these checks. Each case leaves one
    /// out or changes it.
    /// </summary>
    private const string CONNECT = "<connectionstring connect=\"Host=localhost\"/>";
    private const string SQL = "<sql>SELECT 1</sql>";
    private const string OUTPUT = "<output name=\"o.xml\"/>";
    private const string GRID = "<dataset name=\"d\"/><table name=\"t\"/>";
    private const string COLUMN = "<column name=\"c\"/>";

    [Fact]
    public void ConfigurationErrorsReturnOne()
    {
      Gateway objRun = new Gateway();
      // Cases pair by index with sMessages. For example, case 3 keeps only the table and so lacks
      // the dataset, and case 6 adds an unknown columns tag. In case 8 the password attribute is
      // plain text that Encrypt did not make.
      string[] sTags = {
        SQL + OUTPUT + GRID + COLUMN, CONNECT + OUTPUT + GRID + COLUMN, CONNECT + SQL + GRID + COLUMN,
        CONNECT + SQL + OUTPUT + "<table name=\"t\"/>" + COLUMN, CONNECT + SQL + OUTPUT + "<dataset name=\"d\"/>" + COLUMN, CONNECT + SQL + OUTPUT + GRID,
        CONNECT + SQL + OUTPUT + GRID + COLUMN + "<columns/>", CONNECT + SQL + OUTPUT + GRID + "<column name=\"c\" size=\"9\"/>",
        "<connectionstring connect=\"Password={password}\" password=\"plain\"/>" + SQL + OUTPUT + GRID + COLUMN,
        CONNECT + SQL + OUTPUT + "<stylesheet name=\"none.xsl\"/>" + GRID + COLUMN };
      string[] sMessages = {
        "Error: Missing connection string in configuration file.", "Error: Missing SQL statement.", "Error: Missing output file in arguments.",
        "Error: Missing dataset name.", "Error: Missing table name.", "Error: Missing columns from data set.",
        "Error: Invalid XML Tag in config file.", "Error: Invalid XML attribute in tag: size.",
        "Error: Invalid Password in database statement.", "Error: Stylesheet: none.xsl does not exist." };
      for (int i = 0; i < sTags.Length; i++)
      {
        // Every round overwrites the same c.xml.
        objRun.Run("-c", objRun.Write("c.xml", "<configuration>" + sTags[i] + "</configuration>"));
        Assert.Equal(1, objRun.ReturnCode);
        // Equal rather than StartsWith: the error output must be exactly these two lines and
        // nothing more.
        Assert.Equal(sMessages[i] + "\nError: Error creating output file.\n", objRun.Err);
      }
    }
  } // end class ConfigurationTests
} // end Tests
