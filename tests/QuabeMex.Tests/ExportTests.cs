/*
 * Runs full exports against the tests' PostgreSQL database, whose item table the assertions expect
 * to hold Anchor, Bolt and Chain with ids 1 to 3. The tests check row output, encoding, constants,
 * stylesheets, parameters, log output, the empty result, server errors, forxml queries and library
 * functions. Each test writes its configuration through Gateway.Config and reads the results back
 * from the Gateway folder.
 */
using System.IO;
using Xunit;

namespace VELLERO.CommunicationGrid.dbx.Tests
{
  /// <summary>
  /// The exports against the tests' PostgreSQL database (tests/run.sh sets it up).</summary>
  public class ExportTests
  {
    /// <summary>
    /// {last} is replaced in the configuration text by some tests and by a -p1/-v1 parameter in
    /// others. The CDATA section keeps &lt;= from being read as markup.
    /// </summary>
    private const string ITEMS = "<sql><![CDATA[SELECT id, name, price FROM item WHERE id <= {last} ORDER BY id]]></sql>\n"
      + "<dataset name=\"Items\"/><table name=\"Item\"/><column name=\"Id\"/><column name=\"Name\"/><column name=\"Price\"/>\n";
    /// <summary>
    /// Selects the Name elements of a normal export, or Item elements without child elements, which
    /// is how the forxml output holds its names. {0} is replaced with a prefix that tells the two
    /// stylesheets apart.
    /// </summary>
    private const string NAMES_XSL = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>"
      + "<xsl:template match=\"/\">{0}<xsl:for-each select=\"//Name|//Item[not(*)]\"><xsl:value-of select=\".\"/>;</xsl:for-each></xsl:template></xsl:stylesheet>";

    [Fact]
    public void ExportWritesRowsWithConstantsInTheEncoding()
    {
      Gateway objRun = new Gateway();
      // The é in the constant checks that iso-8859-1 is used for the encoding. The bytes are
      // therefore read back with Latin1.
      string sConfig = objRun.Config("c.xml", ITEMS.Replace("{last}", "2") + "<output name=\"items.xml\" encoding=\"iso-8859-1\"/><constant name=\"Shop\" value=\"Caf\u00e9\"/>");
      objRun.Run("-c", sConfig);
      Assert.Equal(0, objRun.ReturnCode);
      byte[] bOutput = File.ReadAllBytes(Path.Combine(objRun.Folder, "items.xml"));
      // The constant Shop is expected as the last child of each row, after the configured columns.
      Assert.Equal("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\n<Items>\n"
        + "  <Item>\n    <Id>1</Id>\n    <Name>Anchor</Name>\n    <Price>12.50</Price>\n    <Shop>Caf\u00e9</Shop>\n  </Item>\n"
        + "  <Item>\n    <Id>2</Id>\n    <Name>Bolt</Name>\n    <Price>0.75</Price>\n    <Shop>Caf\u00e9</Shop>\n  </Item>\n</Items>",
        System.Text.Encoding.Latin1.GetString(bOutput).Replace("\r\n", "\n"));

      // -o replaces the output name from the configuration.
      objRun.Run("-c", sConfig, "-o", "other.xml");
      Assert.Equal(0, objRun.ReturnCode);
      Assert.Contains("<Name>Bolt</Name>", objRun.Read("other.xml"));
    }

    [Fact]
    public void StylesheetOfConfigurationOrCommandLineTransformsTheExport()
    {
      Gateway objRun = new Gateway();
      objRun.Write("names.xsl", NAMES_XSL.Replace("{0}", "names:"));
      objRun.Write("other.xsl", NAMES_XSL.Replace("{0}", "other:"));
      string sConfig = objRun.Config("c.xml", ITEMS.Replace("{last}", "3") + "<output name=\"names.txt\"/><stylesheet name=\"names.xsl\"/>");
      objRun.Run("-c", sConfig);
      Assert.Equal(0, objRun.ReturnCode);
      // TrimStart removes a byte order mark that may lead the text output.
      Assert.Equal("names:Anchor;Bolt;Chain;", objRun.Read("names.txt").TrimStart('\uFEFF'));
      // -s replaces the configured stylesheet, so names.txt is written again with the other
      // prefix.
      objRun.Run("-c", sConfig, "-s", "other.xsl");
      Assert.Equal("other:Anchor;Bolt;Chain;", objRun.Read("names.txt").TrimStart('\uFEFF'));
    }

    [Fact]
    public void ParametersReplaceNamesInSqlConstantsOutputAndLogfile()
    {
      Gateway objRun = new Gateway();
      string sConfig = objRun.Config("c.xml", ITEMS + "<output name=\"unused.xml\"/><constant name=\"Batch\" value=\"b{batch}\"/>");
      // The parameters define last=1 and batch=7. Braced names are replaced in the SQL, in
      // constant values and in the -o and -l values, which gives out_7.xml and log_7.txt.
      objRun.Run("-c", sConfig, "-p1", "last", "-v1", "1", "--parameter2", "batch", "--value2", "7", "-o", "out_{batch}.xml", "-l", "log_{batch}.txt");
      Assert.Equal(0, objRun.ReturnCode);
      string sOutput = objRun.Read("out_7.xml");
      Assert.Contains("<Name>Anchor</Name>", sOutput);
      Assert.DoesNotContain("Bolt", sOutput);
      Assert.Contains("<Batch>b7</Batch>", sOutput);
      Assert.True(File.Exists(Path.Combine(objRun.Folder, "log_7.txt")));
    }

    [Fact]
    public void LogfileAndVerboseReportTheProgress()
    {
      Gateway objRun = new Gateway();
      string sConfig = objRun.Config("c.xml", ITEMS + "<output name=\"o.xml\"/>");
      // -l writes a log file and -v echoes the progress to standard output.
      objRun.Run("-c", sConfig, "-p1", "last", "-v1", "3", "-l", "run.log", "-v");
      Assert.Equal(0, objRun.ReturnCode);
      string[] sSteps = { "Info: Start.", "Info: Parameter Defined: last = 3", "Info: Creating XML Output file.", "Info: Reading Data from", "Info: Writing Data to", "Info: Finish." };
      string sLog = objRun.Read("run.log");
      foreach (string sStep in sSteps)
      {
        // Logfile writes date, tab, type, tab, text, so each step follows "lInfo" and a tab.
        Assert.Contains("lInfo\t" + sStep, sLog);
        Assert.Contains(sStep, objRun.Out);
      }
      Assert.Contains("QuabeMex v", objRun.Out);
      Assert.Contains("Copyright", objRun.Out);
    }

    [Fact]
    public void EmptyResultWritesNothingAndReturnsTwo()
    {
      Gateway objRun = new Gateway();
      // last=0 selects no rows, which should give return code 2 and no output file.
      objRun.Run("-c", objRun.Config("c.xml", ITEMS.Replace("{last}", "0") + "<output name=\"o.xml\"/>"), "-v", "-l", "run.log");
      Assert.Equal(2, objRun.ReturnCode);
      Assert.False(File.Exists(Path.Combine(objRun.Folder, "o.xml")));
      Assert.Equal("Error: No data to write.\nError: Error creating output file.\n", objRun.Err);
      // The empty-result error is logged with the critical type.
      Assert.Contains("lErr_Critical\tError: No data to write.", objRun.Read("run.log"));
    }

    [Fact]
    public void SqlThatTheServerRefusesReturnsThree()
    {
      Gateway objRun = new Gateway();
      // Only "FROM item" is changed, since Replace is case-sensitive and the capitalised table tag
      // stays as it is. The server's refusal should give return code 3, with its message passed on
      // to standard error.
      objRun.Run("-c", objRun.Config("c.xml", ITEMS.Replace("item", "no_such_table") + "<output name=\"o.xml\"/>"), "-p1", "last", "-v1", "1", "-v");
      Assert.Equal(3, objRun.ReturnCode);
      Assert.Contains("relation \"no_such_table\" does not exist", objRun.Err);
    }

    [Fact]
    public void ForXmlSqlWritesItsOwnXml()
    {
      Gateway objRun = new Gateway();
      objRun.Write("names.xsl", NAMES_XSL.Replace("{0}", ""));
      // With forxml="yes" the query returns one XML value. The program is expected to write it
      // after a declaration, with no indenting.
      string sSql = "<sql forxml=\"yes\">SELECT xmlelement(name \"Items\", xmlagg(xmlelement(name \"Item\", name) ORDER BY id)) FROM item</sql>";
      objRun.Run("-c", objRun.Config("c.xml", sSql + "<output name=\"o.xml\"/>"));
      Assert.Equal(0, objRun.ReturnCode);
      Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><Items><Item>Anchor</Item><Item>Bolt</Item><Item>Chain</Item></Items>", objRun.Read("o.xml"));
      // The stylesheet applies to forxml output too.
      objRun.Run("-c", objRun.Config("c.xml", sSql + "<output name=\"o.txt\"/><stylesheet name=\"names.xsl\"/>"));
      Assert.Equal("Anchor;Bolt;Chain;", objRun.Read("o.txt").TrimStart('\uFEFF'));
    }

    [Fact]
    public void FunctionOfTheProgramsSettingsComputesAParameterValue()
    {
      Gateway objRun = new Gateway();
      string sConfig = objRun.Config("c.xml", ITEMS.Replace("{last}", "1") + "<output name=\"o.xml\"/><constant name=\"Tag\" value=\"{tag}\"/>");
      // The value starting with @ calls the Join function, which joins its arguments with '-'.
      // Single quotes, double quotes and bare words all give arguments, so a, "b c" and d become
      // a-b c-d.
      objRun.Run("-c", sConfig, "-p1", "tag", "-v1", "@Join('a', \"b c\", d)");
      Assert.Equal(0, objRun.ReturnCode);
      Assert.Contains("<Tag>a-b c-d</Tag>", objRun.Read("o.xml"));

      // A function name not found in the library should end the run with return code 1 and only
      // this error line.
      objRun.Run("-c", sConfig, "-p1", "tag", "-v1", "@Unknown(a)");
      Assert.Equal(1, objRun.ReturnCode);
      Assert.Equal("Error: Unable to find function in current library.\n", objRun.Err);
    }
  } // end class ExportTests
} // end Tests
