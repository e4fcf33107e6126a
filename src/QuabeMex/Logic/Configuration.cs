using System;

namespace VELLERO.CommunicationGrid.dbx.Logic
{
  /// <summary>
  /// Contains the Database Gateway configuration data.</summary>
  internal class Configuration
  {
    private enum conf_error_enum { cNo_Error, cMissing_Connection, cMissing_SQL , cMissing_Output , cMissing_Stylesheet , cMissing_Dataset, cMissing_Table, cMissing_Columns , cInvalid_Tag , cInvalid_Attribute , cInvalid_Password , cInvalid_User };
    private enum tag_enum { tConnect, tSql , tStylesheet , tOutput , tColumn , tConstant , tDataset , tTable , tUnknown };
    /// <summary>
    /// Keys are the ints 1, 2, 3 and so on, in the order the column tags appear. Database.Read
    /// looks them up by that index, so the numbering must start at 1 and have no gaps.
    /// </summary>
    private System.Collections.Hashtable hColumns = new System.Collections.Hashtable();
    /// <summary>
    /// The key is the output column name and the value is the text after parameter substitution.
    /// The first constant with a given name wins.
    /// </summary>
    private System.Collections.Hashtable hConstants = new System.Collections.Hashtable();
    private tag_enum eCurrentTag = tag_enum.tUnknown;
    private conf_error_enum eError = conf_error_enum.cNo_Error;
    private bool bError = false;
    /// <summary>
    /// Index 0 holds the offending tag or attribute name, and index 1 the tag that carries a bad
    /// attribute. ErrorText formats these.
    /// </summary>
    private string[] sErrorPart = new string[4];
    private string sConnect = "";
    private bool bConnect = false;
    private string sPassword = "";
    private bool bPassword = false;
    private string sUser = "";
    private bool bUser = false;
    private string sSQL = "";
    private bool bSQL = false;
    private bool bSQLForXML = false;
    private string sOutput = "";
    private bool bOutput = false;
    private string sOutputEncoding = "";
    private bool bOutputEncoding = false;
    private string sStylesheet = "";
    private bool bStylesheet = false;
    private string sDataset = "";
    private bool bDataset = false;
    private string sTable = "";
    private bool bTable = false;
    /// <summary>
    /// This is the last key handed out. It is incremented before use, so the first column gets key
    /// 1.
    /// </summary>
    private int iColumnKey = 0;
    private const string TAG_CONFIG = "configuration";
    private const string TAG_CONNECT = "connectionstring";
    private const string TAG_SQL = "sql";
    private const string TAG_OUTPUT = "output";
    private const string TAG_STYLESHEET = "stylesheet";
    private const string TAG_DATASET = "dataset";
    private const string TAG_TABLE = "table";
    private const string TAG_COLUMN = "column";
    private const string TAG_CONSTANT = "constant";
    private const string ATT_CONNECT = "connect";
    private const string ATT_USER = "user";
    private const string ATT_PASSWORD = "password";
    private const string ATT_FORXML = "forxml";
    private const string ATT_NAME = "name";
    private const string ATT_VALUE = "value";
    private const string ATT_ENCODING = "encoding";
    private const string VAL_FORXML = "yes";

    /// <summary>
    /// Parse the <c>Configuration File</c> (XML) and  creates the necessary variables for the execution of a Grid  Work Unit.</summary>
    /// <param name="cmd">
    /// <c>Command object</c> with the program arguments e and the  Parameter List.</param>
    /// <seealso cref="VELLERO.CommunicationGrid.dbx.Logic.Command">
    /// Comando Object</seealso>
    public Configuration(VELLERO.CommunicationGrid.dbx.Logic.Command cmd)
    {
      string sCurTag = "";
      string sAttTag = "";
      string sKey = "";
      string sValue = "";
      bool bKey = false;
      bool bValue = false;
      int iCount;
      System.Xml.XmlTextReader reader;
      VELLERO.CommunicationGrid.Share.Logic.Encryption objEncrypt;
      try
      {
        // Create the variables for overwrite
        if (cmd.IsOutput)
        {
          sOutput = cmd.Output;
          bOutput = true;
        }
        else
          bOutput = false;
        if (cmd.IsStylesheet)
        {
          sStylesheet = cmd.Stylesheet;
          bStylesheet = true;
        }
        else
          bStylesheet = false;

        // Read the Configuration file for the Database to Grid Gateway
        reader = new System.Xml.XmlTextReader(cmd.Config);
        // With no resolver, the reader does not fetch external DTDs or entities referenced by the
        // file.
        reader.XmlResolver = null;
        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            // If the node is a tag, extract the tag name and the attributes and values
            case System.Xml.XmlNodeType.Element:
              // Check the tag name and attributes for validate them
              // Check the tag name first and sets the eCurrentTag enum
              sCurTag = reader.Name;
              // Tag and attribute names are matched case-insensitively, and attribute values are
              // trimmed. Any unknown tag or attribute stops parsing at once, which skips
              // decryption, SQL substitution and validate(); only IsError and ErrorText report the
              // problem.
              switch (sCurTag.ToLower())
              {
                // Root Tag
                case TAG_CONFIG:
                  // The root tag is accepted without reading its attributes.
                  break;
                // Connection String tag
                case TAG_CONNECT:
                  // eCurrentTag is not reset at the end tag, so Text and CDATA nodes are
                  // attributed to the most recently opened known tag.
                  eCurrentTag = tag_enum.tConnect;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_CONNECT:
                        sConnect = reader.Value.Trim();
                        if (sConnect.Length > 0) bConnect = true;
                        break;
                      case ATT_PASSWORD:
                        // User and password are kept in their encrypted form here. They are
                        // decrypted after parsing and put into the connect string.
                        sPassword = reader.Value.Trim();
                        if (sPassword.Length > 0) bPassword = true;
                        break;
                      case ATT_USER:
                        sUser = reader.Value.Trim();
                        if (sUser.Length > 0) bUser = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // SQL Tag:
                case TAG_SQL:
                  eCurrentTag = tag_enum.tSql;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_FORXML:
                        // Only "yes" (any case, trimmed) turns FOR XML mode on, and no value turns
                        // it off again.
                        if (reader.Value.Trim().ToLower() == VAL_FORXML) bSQLForXML = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Dataset tag
                case TAG_DATASET:
                  eCurrentTag = tag_enum.tDataset;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        sDataset = reader.Value.Trim();
                        if (sDataset.Length > 0) bDataset = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Table tag
                case TAG_TABLE:
                  eCurrentTag = tag_enum.tTable;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        sTable = reader.Value.Trim();
                        if (sTable.Length > 0) bTable = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Stylesheet tag
                case TAG_STYLESHEET:
                  eCurrentTag = tag_enum.tStylesheet;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        // This is skipped when the command line already supplied a stylesheet.
                        if (!bStylesheet)
                        {
                          sStylesheet = reader.Value.Trim();
                          if (sStylesheet.Length > 0) bStylesheet = true;
                        }
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Output tag
                case TAG_OUTPUT:
                  eCurrentTag = tag_enum.tOutput;
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        // The command-line output wins, the same precedence rule as for the
                        // stylesheet.
                        if (!bOutput)
                        {
                          sOutput = reader.Value.Trim();
                          if (sOutput.Length > 0) bOutput = true;
                        }
                        break;
                      case ATT_ENCODING:
                        // The encoding is passed by name to Encoding.GetEncoding when the output
                        // is written, so an unknown name fails only then.
                        sOutputEncoding = reader.Value.Trim();
                        if (sOutputEncoding.Length > 0) bOutputEncoding = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Column tag
                case TAG_COLUMN:
                  eCurrentTag = tag_enum.tColumn;
                  // Look for the attributes
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        try
                        {
                          // A column tag without a name attribute gets no key, but an empty name
                          // is still added.
                          iColumnKey++;
                          hColumns.Add(iColumnKey, reader.Value.Trim());
                        }
                        catch
                        {
                        }
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  break;
                // Constant tag
                case TAG_CONSTANT:
                  eCurrentTag = tag_enum.tConstant;
                  // Look for the attributes
                  sKey = "";
                  bKey = false;
                  sValue = "";
                  bValue = false;
                  while (reader.MoveToNextAttribute())
                  {
                    sAttTag = reader.Name.ToLower();
                    switch (sAttTag)
                    {
                      case ATT_NAME:
                        sKey = reader.Value.Trim();
                        if (sKey.Length > 0) bKey = true;
                        break;
                      case ATT_VALUE:
                        sValue = reader.Value.Trim();
                        if (sValue.Length > 0) bValue = true;
                        break;
                      default:
                        bError = true;
                        eError = conf_error_enum.cInvalid_Attribute;
                        sErrorPart[0] = sAttTag;
                        sErrorPart[1] = sCurTag;
                        return;
                    } // end switch attribute
                  } // end loop attribute
                  // Constants with an empty name or value are dropped silently. A duplicate name
                  // makes Hashtable.Add throw, and the catch drops it, so the first one is kept.
                  try
                  {
                    // Check if constant Key and Value exist
                    if (bKey && bValue)
                    {
                      // Replace parameter in Value
                      try
                      {
                        // Each "{name}" in the value becomes that parameter's value; for example,
                        // parameter id=42 turns "ID-{id}" into "ID-42". Parameters are applied in
                        // order from 1 to ParameterCount, so a value containing "{x}" for a later
                        // parameter is replaced again.
                        for (iCount = 1; iCount <= cmd.ParameterCount; iCount++)
                        {
                          sValue = sValue.Replace("{" + cmd.Parameter(iCount) + "}", cmd.Value(iCount));
                        } // end for
                      }
                      catch
                      {
                      }
                      // Insert the Key and Value into the Constants Hashtable
                      hConstants.Add(sKey, sValue);
                    } // end if
                  }
                  catch
                  {
                  }
                  break;
                default:
                  // Any other element name is rejected, and parsing stops here.
                  eCurrentTag = tag_enum.tUnknown;
                  bError = true;
                  eError = conf_error_enum.cInvalid_Tag;
                  sErrorPart[0] = sCurTag;
                  return;
              } // end switch tag
              break;
            case System.Xml.XmlNodeType.Text:
              switch (eCurrentTag)
              {
                case tag_enum.tSql:
                  // Each text node replaces sSQL rather than appending to it. If the sql body is
                  // split into several Text or CDATA nodes, only the last one is kept.
                  sSQL = reader.Value;
                  // Remove spaces before and last
                  sSQL = sSQL.Trim();
                  if (sSQL.Length > 0) bSQL = true;
                  else bSQL = false;
                  break;
              } // end switch
              break;
            // CDATA is handled the same as Text, so the SQL may be wrapped in CDATA to avoid
            // escaping < and &.
            case System.Xml.XmlNodeType.CDATA:
              switch (eCurrentTag)
              {
                case tag_enum.tSql:
                  sSQL = reader.Value;
                  // Remove spaces before and last
                  sSQL = sSQL.Trim();
                  if (sSQL.Length > 0) bSQL = true;
                  else bSQL = false;
                  break;
              } // end switch
              break;
            case System.Xml.XmlNodeType.EndElement:
              sCurTag = reader.Name;
              break;
            case System.Xml.XmlNodeType.Attribute:
              break;
          } // end switch
        } // end loop
      }
      catch (System.Exception e)
      {
        // A missing or malformed configuration file surfaces as an exception, not as IsError, and
        // only the message is kept.
        throw new System.Exception(e.Message);
      } // end try
      // This is reached only when parsing finished without an invalid tag or attribute.
      objEncrypt = new VELLERO.CommunicationGrid.Share.Logic.Encryption();
      // Decrypt the Password
      try
      {
        // This replaces the literal "{password}" placeholder in the connect string. If decryption
        // fails, it sets cInvalid_Password and returns before SQL substitution and validate().
        if (bPassword) sConnect = sConnect.Replace("{password}", objEncrypt.Decrypt(sPassword));
      }
      catch
      {
        bError = true;
        eError = conf_error_enum.cInvalid_Password;
        return;
      }
      // Decrypt the User
      try
      {
        // This runs after the password step, so a "{user}" inside the decrypted password would be
        // replaced too.
        if (bUser) sConnect = sConnect.Replace("{user}", objEncrypt.Decrypt(sUser));
      }
      catch
      {
        bError = true;
        eError = conf_error_enum.cInvalid_User;
        return;
      }
      // Replace parameter in SQL Statement
      try
      {
        // This uses the same "{name}" substitution as constants, applied once to the final SQL
        // text. The connect string gets no parameter substitution.
        for (iCount = 1; iCount <= cmd.ParameterCount; iCount++)
        {
          sSQL = sSQL.Replace("{" + cmd.Parameter(iCount) + "}", cmd.Value(iCount));
        }
      }
      catch (System.Exception e)
      {
        throw new System.Exception(e.Message);
      }
      // Validate the configuration data
      validate();
    }

    /// <summary>
    /// Returns <c>'true'</c> if there are anomalies within the <c> Configuration File</c> data.</summary>
    public bool IsError
    {
      // It is set by parse errors, decryption errors or validate(). Control checks it before any
      // database access.
      get { return bError; }
    }

    /// <summary>
    /// Returns a <c>Error Text</c> string describing the problem.</summary>
    public string ErrorText
    {
      get
      {
        // cNo_Error falls to the default and yields an empty string.
        switch (eError)
        {
          case conf_error_enum.cMissing_Connection:
            return Data.LocalMsgText.err_dbx_missing_connection_string;
          case conf_error_enum.cMissing_SQL:
            return Data.LocalMsgText.err_dbx_missing_sql_string;
          case conf_error_enum.cMissing_Output:
            return Data.LocalMsgText.err_dbx_missing_output_file;
          case conf_error_enum.cMissing_Stylesheet:
            // The message shows the stylesheet path in use, which may come from the command line.
            return string.Format(Data.LocalMsgText.err_dbx_stylesheet_not_exist, this.Stylesheet);
          case conf_error_enum.cMissing_Dataset:
            return Data.LocalMsgText.err_dbx_missing_dataset_name;
          case conf_error_enum.cMissing_Table:
            return Data.LocalMsgText.err_dbx_missing_table_name;
          case conf_error_enum.cMissing_Columns:
            return Data.LocalMsgText.err_dbx_missing_columns;
          case conf_error_enum.cInvalid_Tag:
            return string.Format(Data.LocalMsgText.err_dbx_invalid_xml_tag, sErrorPart[0]);
          case conf_error_enum.cInvalid_Attribute:
            return string.Format(Data.LocalMsgText.err_dbx_invalid_xml_attribute, sErrorPart[0], sErrorPart[1]);
          case conf_error_enum.cInvalid_Password:
            return Data.LocalMsgText.err_dbx_invalid_password;
          case conf_error_enum.cInvalid_User:
            return Data.LocalMsgText.err_dbx_invalid_user;
          default: return "";
        }
      }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> column</c> , otherwise <c>false</c>.</summary>
    public bool IsColumn
    {
      get { return (hColumns.Count > 0); }
    }

    /// <summary>
    /// Returns a <c>Hashtable</c> object with all the column of the <c>Configuration  File</c>.</summary>
    public System.Collections.Hashtable Columns
    {
      get { return hColumns; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> constant</c> , otherwise <c>false</c>.</summary>
    public bool IsConstant
    {
      get { return (hConstants.Count > 0); }
    }

    /// <summary>
    /// Returns a <c>Hashtable</c> object with all the constant of the <c>Configuration  File</c>. The <c>'Key'</c> is the column name and the <c>'Value'</c>  is the content.</summary>
    public System.Collections.Hashtable Constants
    {
      get { return hConstants; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> connectionstring</c> , otherwise <c>false</c>.</summary>
    public bool IsConnect
    {
      get { return bConnect; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the OLE DB connect string found in the Tag <c>  connectionstring</c> ,  <c>&lt;connectionstring connect = "xxx"&gt;</c>.</summary>
    public String Connect
    {
      get { return sConnect; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> sql</c> , otherwise <c>false</c>.</summary>
    public bool IsSQL
    {
      get { return bSQL; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> sql</c> and the attribute <c>forxml="yes"</c> , otherwise <c>false</c>.</summary>
    public bool IsSQLForXML
    {
      // It is set only by forxml="yes" on the sql tag, and it switches Grid to reading a
      // single-column XML result.
      get { return bSQLForXML; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the SQL code found in the Tag <c>sql</c>  <c>&lt;sql&gt;code&lt;/sql&gt;</c>.</summary>
    public String SQL
    {
      get { return sSQL; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> output</c> , otherwise <c>false</c>.</summary>
    public bool IsOutput
    {
      get { return bOutput; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the XML file found in Tag <c>output</c> , <c>  &lt;output name="xxx"&gt;</c>.</summary>
    public string Output
    {
      get { return sOutput; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> output</c> and the attribute <c>encoding</c>, otherwise <c> false</c>.</summary>
    public bool IsOutputEncoding
    {
      get { return bOutputEncoding; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the Encoding found in Tag <c>output</c> and  at the attribute <c>encoding</c> , <c>&lt;output name="xxx"  encoding="utf-8"&gt;</c>.</summary>
    public string OutputEncoding
    {
      get { return sOutputEncoding; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the tag <c> stylesheet</c> , otherwise <c> false</c>.</summary>
    public bool IsStylesheet
    {
      get { return bStylesheet; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the XLST file found in the Tag <c> stylesheet</c>  , <c>&lt;stylesheet name="xxx"&gt;</c>.</summary>
    public string Stylesheet
    {
      get { return sStylesheet; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the  <c>dataset</c> , otherwise <c>false</c>.</summary>
    public bool IsDataset
    {
      get { return bDataset; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the Dataset Name found in the Tag <c>dataset</c>  at the attribute <c>name</c> , <c>&lt;dataset name="yyy"&gt;</c>.</summary>
    public string Dataset
    {
      get { return sDataset; }
    }

    /// <summary>
    /// Returns <c>'true'</c> if in the <c>Configuration File</c> exists the <c>  table</c> , otherwise <c>false</c>.</summary>
    public bool IsTable
    {
      get { return bTable; }
    }

    /// <summary>
    /// Returns a <c>String</c> with the Table Name found in the Tag <c>table</c> at  the attribute <c>name</c> , <c>&lt;table name="zzz"&gt;</c>.</summary>
    public string Table
    {
      get { return sTable; }
    }

    /// <summary>
    /// Only the first problem found is reported, in this order: connection, SQL, output, stylesheet
    /// file, dataset, table, columns.
    /// </summary>
    private void validate()
    {
      // Validate presence  of connect string
      if (!IsConnect)
      {
        bError = true;
        eError = conf_error_enum.cMissing_Connection;
      }
      // Validate presence of SQL string
      else if (!IsSQL)
      {
        bError = true;
        eError = conf_error_enum.cMissing_SQL;
      }
      // Validate presence of output file
      else if (!IsOutput)
      {
        bError = true;
        eError = conf_error_enum.cMissing_Output;
      }
      else
      {
        // Validate the presence of stylesheet file (optional)
        if (IsStylesheet)
        {
          // The file is checked only when a stylesheet was given. A missing file returns at once,
          // so the remaining checks are skipped.
          if (!VELLERO.CommunicationGrid.Share.Data.File.Exists(sStylesheet))
          {
            bError = true;
            eError = conf_error_enum.cMissing_Stylesheet;
            return;
          }
        }
        // The Dataset and Table tags are necessary only in case the SQL code doesn't  have the FOR XML syntax.
        if (!IsDataset && !IsSQLForXML)
        {
          bError = true;
          eError = conf_error_enum.cMissing_Dataset;
        }
        // Validate the presence of table tag
        else if (!IsTable && !IsSQLForXML)
        {
          bError = true;
          eError = conf_error_enum.cMissing_Table;
        }
        // Validate the presence of column tags only in not 'FORXML'.
        else if (!IsColumn && !IsSQLForXML)
        {
          bError = true;
          eError = conf_error_enum.cMissing_Columns;
        }
      } // end if
    }
  } // end class Configuration
} // end Logic
