using System;
using System.Data;
using System.Xml;
using System.Xml.Xsl;

namespace VELLERO.CommunicationGrid.dbx.Logic
{
  /// <summary>
  /// Contains the function for the creating of XML file.</summary>
  internal class Grid
  {
    /// <summary>
    /// gEmpty is the only failure Grid records itself; other problems are thrown.
    /// </summary>
    private enum grid_error_enum { gNo_Error, gEmpty };
		private Configuration configuration;
		private DataSet ds;
		/// <summary>
		/// This holds the concatenated FOR XML result and stays empty in dataset mode.
		/// </summary>
		private string sXML = "";
		private grid_error_enum eError = grid_error_enum.gNo_Error;
		private bool bError = false;

    /// <summary>
    /// Constructor for the 'Grid' object.</summary>
    /// <param name="configfile">
    /// Congiguration File object.</param>
    public Grid(Configuration configfile )
    {
      configuration = configfile;
    }

    /// <summary>
    /// Returns <c>'true'</c> if there is a problem with execution.</summary>
    public bool IsError
    {
      get { return bError; }
    }

    /// <summary>
    /// <c>Error Text</c> string for the error description.</summary>
    public string ErrorText
    {
      get
      {
        switch (eError)
        {
          case grid_error_enum.gEmpty:
            return Data.LocalMsgText.err_dbx_empty_data;
          default: return "";
        }
      }
    }

    /// <summary>
    /// Returns <c>'true'</c> if the dataset is empty.</summary>
    public bool IsEmpty
    {
      get { return eError == grid_error_enum.gEmpty ; }
    }

    /// <summary>
    /// Read the query from the database.</summary>
    /// <returns>
    /// <c>'true'</c> if rows were read, <c>'false'</c> if the result is empty.</returns>
    public bool Read()
    {
      bool bResult = true;
      try
      {
        VELLERO.CommunicationGrid.dbx.Data.Database objDB = new VELLERO.CommunicationGrid.dbx.Data.Database();
        // Dataset, table, columns and constants are ignored in this mode. Only the first field of
        // each row is kept, because the array has one slot.
        if (configuration.IsSQLForXML)
        {
          // The FOR XML result arrives as one column split across rows
          System.Data.OleDb.OleDbDataReader rdData = objDB.SelectSQL(configuration.Connect, configuration.SQL);
          object[] objData = new object[1];
          while (rdData.Read())
          {
            rdData.GetValues(objData);
            // A DBNull value adds nothing, because its string form is empty.
            sXML += objData[0];
          }
          rdData.Close();
        }
        else
        ds = objDB.Read(
          configuration.Connect , 
          configuration.SQL  , 
          configuration.Dataset , 
          configuration.Table, 
          configuration.Columns , 
          configuration.Constants );
        // The table is looked up by the configured name, which Database.Read created, so it is
        // present whenever that call returned.
        if (configuration.IsSQLForXML ? sXML.Length == 0 : ds.Tables[configuration.Table].Rows.Count == 0)
        {
          bError = true;
          eError = grid_error_enum.gEmpty;
          bResult = false;
        }
      }
      catch (System.Exception e)
      {
        // Only the message is passed on.
        throw new System.Exception(e.Message);
      }
      return bResult;
    }

    /// <summary>
    /// Write the query into a xml file.</summary>
    public void Write()
    {
      // Read must have returned true first. It fills sXML or ds, whichever IsSQLForXML selects.
      try
      {
        // An unknown encoding name makes GetEncoding throw in this block, and code page 0 selects
        // the system default encoding.
        if (configuration.IsStylesheet)
        {
          // Get a temporary File
          string sFile = VELLERO.CommunicationGrid.Share.Data.File.GetTempFileName();
          // Write temporary
          XmlTextWriter textWriter = new XmlTextWriter(sFile, configuration.IsOutputEncoding ? System.Text.Encoding.GetEncoding(configuration.OutputEncoding) : System.Text.Encoding.GetEncoding(0));
          // Format the data
          textWriter.Formatting = Formatting.Indented;
          // Write data temporary file
          textWriter.WriteStartDocument();
          // WriteRaw copies the FOR XML text unchecked. Transform loads the temporary file as a
          // document, so the text must form one well-formed root element.
          if (configuration.IsSQLForXML) textWriter.WriteRaw(sXML);
          else ds.WriteXml(textWriter);
          textWriter.Close();

          // Load stylesheet
          XslCompiledTransform objTransform = new XslCompiledTransform();
          objTransform.Load(configuration.Stylesheet);

          // Apply the stylesheet to the input file and write to Output file
          objTransform.Transform(sFile, configuration.Output);

          // Destroy temporary file
          VELLERO.CommunicationGrid.Share.Data.File.Delete(sFile);
        }
        else
        {
          // Write the output file
          XmlTextWriter textWriter = new XmlTextWriter(configuration.Output, configuration.IsOutputEncoding ? System.Text.Encoding.GetEncoding(configuration.OutputEncoding) : System.Text.Encoding.GetEncoding(0));
          // Format the data
          textWriter.Formatting = Formatting.Indented;
          // Write the data as XML tags
          textWriter.WriteStartDocument();
          // Without a stylesheet, the FOR XML text is written after the XML declaration as it
          // stands.
          if (configuration.IsSQLForXML) textWriter.WriteRaw(sXML);
          else ds.WriteXml(textWriter);
          textWriter.Close();
        } //end if
      }
      catch (System.Exception e)
      {
        throw new System.Exception(e.Message);
      }
    }
	}

  /// <summary>
  /// Contains all text for output or logfile message.</summary>
  internal class Message
	{
    /// <summary>
    /// String message for start of Gateway.</summary>
		public string StartOfProgram
    {
      get { return Data.LocalMsgText.inf_dbx_start_of_program; }
    }

    /// <summary>
    /// String message for end of Gateway.</summary>
    public string EndOfProgram
    {
      get { return Data.LocalMsgText.inf_dbx_end_of_program; }
    }

    /// <summary>
    /// String message for the creation of output file.</summary>
    public string CreatingOutputFile
    {
      get { return Data.LocalMsgText.inf_dbx_creating_output; }
    }

    /// <summary>
    /// String message for list the query parameter.</summary>
    public string ListParameter
    {
      get { return Data.LocalMsgText.inf_dbx_list_parameter; }
    }

    /// <summary>
    /// String message for Gateway reading the Grid.</summary>
    public string ReadGrid
    {
      get { return Data.LocalMsgText.inf_dbx_grid_read; }
    }

    /// <summary>
    /// String message for Gateway writing the Grid.</summary>
    public string WriteGrid
    {
      get { return Data.LocalMsgText.inf_dbx_grid_write; }
    }

    /// <summary>
    /// String message for Gateway have a error.</summary>
    public string FileCreationError
    {
      get { return Data.LocalMsgText.err_dbx_file_creation_error; }
    }
	}
} // end Logic
