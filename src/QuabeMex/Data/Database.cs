using System;
using System.Data;
using System.Data.OleDb;


namespace VELLERO.CommunicationGrid.dbx.Data
{
  /// <summary>
  /// Contains all basic function for Database Access (ADO.NET OleDB)</summary>
  internal class Database
  {
    /// <summary>
    /// Execute the SQL syntax.</summary>
    /// <param name="ConnectString">
    /// ADO.NET connect string.</param>
    /// <param name="SQL">
    /// SQL syntax.</param>
    /// <param name="DataSetName">
    /// Dataset name.</param>
    /// <param name="TableName">
    /// Table name.</param>
    /// <param name="Columns">
    /// Hashtable with all Columns name.</param>
    /// <param name="Constants">
    /// Hashtable with all Constants key, value.</param>
    /// <returns>
    /// Return a Dataset.</returns>
    /// <remarks>
    /// Sample Usage:
    /// <code>
    /// VELLERO.CommunicationGrid.dbx.Data.Database objDB;
    /// try
    /// {
    ///   objDB = new VELLERO.CommunicationGrid.dbx.Data.Database();
    ///   ds = objDB.Read(
    ///        objConfig.Connect ,
    ///        objConfig.SQL , 
    ///        objConfig.Dataset , 
    ///        objConfig.Table , 
    ///        objConfig.Columns , 
    ///        objConfig.Constants );
    ///   }
    /// catch (Exception e)
    /// {
    ///   throw new Exception(e.Message);
    /// }
    /// </code>
    /// </remarks>
    public DataSet Read(string ConnectString , string SQL , string DataSetName , string TableName , 
      System.Collections.Hashtable Columns , System.Collections.Hashtable Constants )
    {
      // Variables
      DataSet dsDataSet = new DataSet(DataSetName);
      DataTable dtTable;
      OleDbDataReader rdData;
      int iColumnCount;
      object[] objData;
      int iArrayCount;
      try
      {
        // Create Columns
        dtTable = dsDataSet.Tables.Add(TableName);
        // Columns is read by integer key from 1 to Count, in the order Configuration numbered the
        // column tags. A gap in the keys gives a null entry, and ToString then throws.
        for (int iCounter=1 ; iCounter <= Columns.Count; iCounter++)
          dtTable.Columns.Add(Columns[iCounter].ToString());
        // Constant columns follow the query columns. Hashtable order is unspecified, but Keys and
        // Values of the same table enumerate in matching order, and the loop that fills the row
        // relies on that.
        foreach ( string key in Constants.Keys )
        {
          dtTable.Columns.Add(key);
        }

        // Execute SQL
        rdData = SelectSQL(ConnectString, SQL);
        if (rdData != null)
        {
          // Move until reader not empty 
          while (rdData.Read()) 
          {
            // Create a array for the row
            iColumnCount = Columns.Count + Constants.Count;
            // Query values are matched by position, not by name. GetValues copies as many fields
            // as fit, then the slots from Columns.Count onward are overwritten with constants.
            // Example: 3 columns and 2 constants give an array of 5, and indexes 3 and 4 hold the
            // constants.
            objData = new Object[iColumnCount];

            // Transfer the row from reader to array
            rdData.GetValues(objData);

            // Transfer the constants
            iArrayCount = Columns.Count;
            foreach ( string constant in Constants.Values )
            {
              objData[iArrayCount] = constant;
              iArrayCount++;
            } // end foreach

            // Transfer array to DataTable
            dtTable.Rows.Add(objData);
          } // end while

          // Close the reader
          rdData.Close();
        } // end if reader
      }
      catch (Exception e)
      {
        // Only the message is passed on; the original exception type and stack trace are not kept.
        throw new Exception(e.Message);
      } // end try

      // Return the result
      return dsDataSet;
    }

    /// <summary>
    /// Opens the connection and executes the SQL syntax.</summary>
    /// <param name="ConnectString">
    /// ADO.NET connect string.</param>
    /// <param name="SQL">
    /// SQL syntax.</param>
    /// <returns>
    /// An OleDbDataReader that closes the connection when it is closed.</returns>
    public System.Data.OleDb.OleDbDataReader SelectSQL(string ConnectString, string SQL)
    {
      System.Data.OleDb.OleDbConnection con;
      System.Data.OleDb.OleDbCommand cmd;
      System.Data.OleDb.OleDbDataReader _QueryResult;
      try
      {
        // Create the connection
        con = new System.Data.OleDb.OleDbConnection(ConnectString);
        // CloseConnection ties the connection to the reader. The caller owns the reader, and
        // closing it also closes the connection.
        cmd = new System.Data.OleDb.OleDbCommand(SQL, con);
        // Open the database
        con.Open();
        // Execute the SQL 
        _QueryResult = cmd.ExecuteReader(CommandBehavior.CloseConnection);
      }
      catch (System.Exception e)
      {
        // Error found
        throw new System.Exception(e.Message);
      }
      // return the query result
      return _QueryResult;
    }
  } // end class
} // end Data
