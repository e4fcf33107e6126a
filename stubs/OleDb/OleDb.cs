// Stand-in for System.Data.OleDb, which works on Windows only. It holds just the members that
// src/QuabeMex/Data/Database.cs calls and hands them on to a PostgreSQL server through Npgsql:
// the OLE DB connect string, less its Provider= key, is Npgsql's.
using System.Data.Common;
using Npgsql;

namespace System.Data.OleDb
{
  /// <summary>
  /// A connection to the database.</summary>
  public class OleDbConnection
  {
    internal NpgsqlConnection objConnection;

    public OleDbConnection(string connectionString)
    {
      DbConnectionStringBuilder objBuilder = new DbConnectionStringBuilder();
      objBuilder.ConnectionString = connectionString;
      objBuilder.Remove("Provider");
      objConnection = new NpgsqlConnection(objBuilder.ConnectionString);
    }

    public void Open()
    {
      objConnection.Open();
    }
  } // end class OleDbConnection

  /// <summary>
  /// A SQL statement to run on a connection.</summary>
  public class OleDbCommand
  {
    private NpgsqlCommand objCommand;

    public OleDbCommand(string cmdText, OleDbConnection connection)
    {
      objCommand = new NpgsqlCommand(cmdText, connection.objConnection);
    }

    public OleDbDataReader ExecuteReader(CommandBehavior behavior)
    {
      return new OleDbDataReader(objCommand.ExecuteReader(behavior));
    }
  } // end class OleDbCommand

  /// <summary>
  /// Reads the rows of a result forward.</summary>
  public class OleDbDataReader
  {
    private NpgsqlDataReader objReader;

    internal OleDbDataReader(NpgsqlDataReader reader)
    {
      objReader = reader;
    }

    public bool Read()
    {
      return objReader.Read();
    }

    public int GetValues(object[] values)
    {
      return objReader.GetValues(values);
    }

    public void Close()
    {
      objReader.Close();
    }
  } // end class OleDbDataReader
} // end OleDb
