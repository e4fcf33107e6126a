/*
 * Runs one database-to-XML gateway job from the command line. Arguments become a Command object,
 * which decides whether to print help, report argument errors, print an encrypted text, or go on
 * to the real work. The real work builds a Configuration from the config file, then a Grid that
 * reads the query result and writes the output file. Each step is logged to the logfile and/or the
 * console, depending on the logfile and verbose flags. The exit code lives in the static
 * ProgramReturnCode: error paths set its Error before returning ReturnCode, and every exception
 * lands in the outer catch.
 */
using System;
using System.IO;

namespace VELLERO.CommunicationGrid.dbx.Output
{
  /// <summary>
  /// Entry point for Database to Grid Gateway.</summary>
  internal class Control
  {
    /// <summary> 
    ///The main function.</summary>
    /// <param name="args">
    /// Program arguments.</param>
    /// <returns>
    /// The program return code.</returns>
    static int Main(string[] args)
    {
      // Create alias for Standard Error
      TextWriter cerr = Console.Error;
      // Create command line object
      Logic.Command objCommand;
      Share.Output.Logfile objLogfile;
      try
      {
        // Retrieve the arguments in a object
        objCommand = new Logic.Command(args);
			  // The logfile is built from the parsed arguments before help or error checks, so it
			  // exists for every later log call.
			  objLogfile = new Share.Output.Logfile(objCommand.Logfile);
        Logic.Message objMsg = new Logic.Message();

        // Check for existence of arguments. If no args, display command line help.
        if (objCommand.IsHelp || args.Length == 0)
        {
          Console.WriteLine(objCommand.HelpText);
          // Help returns ReturnCode without setting Error first.
          return Share.Output.ProgramReturnCode.ReturnCode;
        } // end if
        // Display any command line errors
        if (objCommand.IsError)
        {
          Share.Output.ProgramReturnCode.Error = Share.Output.ProgramReturnCode.program_return_codes_enum.prcError;
          cerr.WriteLine(objCommand.ErrorText);
          return Share.Output.ProgramReturnCode.ReturnCode;
        } // end if

        // Check 'Encrypt' command line
        if (objCommand.IsEncrypt)
        {
          VELLERO.CommunicationGrid.Share.Logic.Encryption objEncrypt;
          objEncrypt = new Share.Logic.Encryption();
          // The printed text is what the connectionstring user and password attributes expect,
          // because Configuration decrypts those attributes and substitutes them for {user} and
          // {password} in the connect string.
          Console.WriteLine( objEncrypt.Encrypt( objCommand.EncryptText ) );
          return Share.Output.ProgramReturnCode.ReturnCode;
        }

		if (objCommand.IsLogfile)
          objLogfile.LogToFile(string.Format(objMsg.StartOfProgram, objCommand.AssemblyNameVersion), Share.Output.Logfile.logtype_enum.lInfo);
        if (objCommand.IsVerbose)
        {
          Console.WriteLine("\n" + objCommand.AssemblyName + " v" + objCommand.AssemblyVersion);
          Console.WriteLine(objCommand.AssemblyCopyright + "\n");
          Console.WriteLine(string.Format(objMsg.StartOfProgram, objCommand.AssemblyNameVersion));
        }        
        // List the arguments
        if ((objCommand.IsLogfile || objCommand.IsVerbose) && objCommand.IsParameter())
          for (int i = 1; i <= objCommand.ParameterCount; i++)
          {
            // Parameters are numbered from 1 to ParameterCount, the same indexing Configuration
            // uses to replace {name} placeholders in the SQL and constants.
            if (objCommand.IsLogfile) objLogfile.LogToFile(string.Format(objMsg.ListParameter, objCommand.Parameter(i), objCommand.Value(i)), Share.Output.Logfile.logtype_enum.lInfo);
            if (objCommand.IsVerbose) Console.WriteLine(string.Format(objMsg.ListParameter, objCommand.Parameter(i), objCommand.Value(i)));
          } // end for


        // Read the Configuration File
        Logic.Configuration objConfig = new Logic.Configuration(objCommand);
        // This is logged before the IsError check, so Output can still be empty here when the
        // config file lacks an output name.
        if (objCommand.IsLogfile) objLogfile.LogToFile(string.Format(objMsg.CreatingOutputFile, objConfig.Output, objCommand.Config), Share.Output.Logfile.logtype_enum.lInfo);
        if (objCommand.IsVerbose) Console.WriteLine(string.Format(objMsg.CreatingOutputFile, objConfig.Output, objCommand.Config));
        
        // Check the errors in the  Configuration File
        if (objConfig.IsError)
        {
          // Configuration problems are reported without throwing; the message always goes to
          // standard error, and to the logfile as well when it is enabled.
          Share.Output.ProgramReturnCode.Error = Share.Output.ProgramReturnCode.program_return_codes_enum.prcError;
          cerr.WriteLine(objConfig.ErrorText);
          cerr.WriteLine(objMsg.FileCreationError);
          if (objCommand.IsLogfile)
          {
            objLogfile.LogToFile(objConfig.ErrorText, Share.Output.Logfile.logtype_enum.lErr_Critical);
            objLogfile.LogToFile(objMsg.FileCreationError, Share.Output.Logfile.logtype_enum.lErr_Critical);
          }
          return Share.Output.ProgramReturnCode.ReturnCode;
        }

		Logic.Grid objGrid = new Logic.Grid(objConfig);
        if (objCommand.IsLogfile) objLogfile.LogToFile(objMsg.ReadGrid, Share.Output.Logfile.logtype_enum.lInfo);
        if (objCommand.IsVerbose) Console.WriteLine(objMsg.ReadGrid);
        // Read returns false when the table has no rows or the FOR XML text is empty; database
        // exceptions are rethrown and reach the outer catch.
        if (objGrid.Read())
        {
          if (objCommand.IsLogfile) objLogfile.LogToFile(objMsg.WriteGrid, Share.Output.Logfile.logtype_enum.lInfo);
          if (objCommand.IsVerbose) Console.WriteLine(objMsg.WriteGrid);
          // With a stylesheet, Write goes through a temporary XML file and transforms it into the
          // output; otherwise it writes the output file directly.
          objGrid.Write();
        }
        else
        {
          // If the result of the Query is empty
          if (objGrid.IsEmpty) Share.Output.ProgramReturnCode.Error = Share.Output.ProgramReturnCode.program_return_codes_enum.prcEmptyResult;
          else  Share.Output.ProgramReturnCode.Error = Share.Output.ProgramReturnCode.program_return_codes_enum.prcUnknown;
          if (objCommand.IsLogfile)
          {
            objLogfile.LogToFile(objGrid.ErrorText, Share.Output.Logfile.logtype_enum.lErr_Critical);
            objLogfile.LogToFile(objMsg.FileCreationError, Share.Output.Logfile.logtype_enum.lErr_Critical);
          }
          // Unlike configuration errors, empty-result messages reach standard error only in
          // verbose mode.
          if (objCommand.IsVerbose)
          {
            cerr.WriteLine(objGrid.ErrorText);
            cerr.WriteLine(objMsg.FileCreationError);
          }
          return Share.Output.ProgramReturnCode.ReturnCode;
        } // end if

        if (objCommand.IsLogfile) objLogfile.LogToFile(string.Format(objMsg.EndOfProgram, objCommand.AssemblyNameVersion), Share.Output.Logfile.logtype_enum.lInfo);
        if (objCommand.IsVerbose) Console.WriteLine(string.Format(objMsg.EndOfProgram, objCommand.AssemblyNameVersion));
      }
      catch (System.Exception e)
      {
        try
        {
          // Command and Logfile are built again because the outer ones may not be assigned when
          // the exception came from their own construction. The empty inner catch ensures a second
          // failure still ends with prcUnknown.
          objCommand = new Logic.Command(args);
          objLogfile = new Share.Output.Logfile(objCommand.Logfile);
          if (objCommand.IsVerbose) cerr.WriteLine(e.Message);
          if (objCommand.IsLogfile) objLogfile.LogToFile(e.Message, Share.Output.Logfile.logtype_enum.lErr_Critical);
        }
        catch { }
        // Error Return Code
        Share.Output.ProgramReturnCode.Error = Share.Output.ProgramReturnCode.program_return_codes_enum.prcUnknown;
        return Share.Output.ProgramReturnCode.ReturnCode;
      } // end try
      // A successful run reaches here with Error untouched by this method.
      return Share.Output.ProgramReturnCode.ReturnCode;
    } // end function
  } // end class Control
} // end Output
