/*
 * Reads and checks the command line for a tool that takes an XML configuration file and optional
 * output, stylesheet, log file, text to encrypt, and numbered parameter/value pairs. The base
 * constructor receives the arguments and the accepted switch list, and every property here reads
 * the given switches from dSwitches. The constructor then runs setMaxParam, validate, runFunctions
 * and substituteSwitches in that order, stopping at the first one that fails and setting bError. A
 * value written as "@Name(args)" is replaced by the result of an IFunction loaded from an assembly
 * named in the app settings. After that, "{parameter}" markers in the output and log file names
 * are replaced by their values.
 */
using System;
using System.Reflection;

namespace VELLERO.CommunicationGrid.dbx.Logic
{
    /// <summary>
    /// Each option has a short and a long switch, and the getters below decide which one wins when
    /// both are given.
    /// </summary>
    internal class Command : VELLERO.CommunicationGrid.Share.Logic.Command
    {
        private const string CMD_SWITCH_CNF_S = "-c";
        private const string CMD_SWITCH_CNF_L = "--config";
        private const string CMD_SWITCH_OUT_S = "-o";
        private const string CMD_SWITCH_OUT_L = "--output";
        private const string CMD_SWITCH_STL_S = "-s";
        private const string CMD_SWITCH_STL_L = "--stylesheet";
        private const string CMD_SWITCH_PRM_S = "-p#";
        private const string CMD_SWITCH_PRM_L = "--parameter#";
        private const string CMD_SWITCH_VAL_S = "-v#";
        private const string CMD_SWITCH_VAL_L = "--value#";
        private const string CMD_SWITCH_ENC_S = "-e";
        private const string CMD_SWITCH_ENC_L = "--encrypt";
        private const string CMD_SWITCH_LOG_S = "-l";
        private const string CMD_SWITCH_LOG_L = "--logfile";
        private const string CMD_SWITCH_VER_S = "-v";
        private const string CMD_SWITCH_VER_L = "--verbose";
        private const string CMD_SWITCH_HLP_S = "-h";
        private const string CMD_SWITCH_HLP_L = "--help";

        /// <summary>
        /// Accepted switches passed to the base constructor; for the "#" entries, this class builds
        /// its own lookup keys by trimming the "#" and appending an index, for example "-p1" or
        /// "--value2".
        /// </summary>
        private static string[] sSwitches = new string[] { CMD_SWITCH_CNF_S, CMD_SWITCH_CNF_L, CMD_SWITCH_OUT_S, CMD_SWITCH_OUT_L, CMD_SWITCH_STL_S, CMD_SWITCH_STL_L, CMD_SWITCH_PRM_S, CMD_SWITCH_PRM_L,
                                                           CMD_SWITCH_VAL_S, CMD_SWITCH_VAL_L, CMD_SWITCH_ENC_S, CMD_SWITCH_ENC_L, CMD_SWITCH_LOG_S, CMD_SWITCH_LOG_L, CMD_SWITCH_VER_S, CMD_SWITCH_VER_L,
                                                           CMD_SWITCH_HLP_S, CMD_SWITCH_HLP_L};
        /// <summary>
        /// Failure reasons owned by this class and stored in eError; ErrorText maps each one except
        /// dNo_Error to a Data.LocalMsgText message.
        /// </summary>
        private enum dbx_error_enum { dNo_Error, dConfig_Not_Set, dMissing_Config_Name, dConfig_File_Not_Exist, dMissing_Output_Name, dMissing_Stylesheet_Name,
                                      dStylesheet_Not_Exist, dMax_Parameter_Overflow, dMin_Parameter_Value, dMissing_Parameter, dMissing_Parameter_Value,
                                      dMissing_PassUser_To_Encrypt, dMissing_Logfile_Name, dFunction_Call}

        /// <summary>
        /// Set by the first failing step in the constructor; it stays dNo_Error when the base class
        /// already reported an error.
        /// </summary>
        private dbx_error_enum eError = dbx_error_enum.dNo_Error;
        /// <summary>
        /// Highest N seen on any "-pN" or "--parameterN" switch, or 0 when there is none; validate,
        /// runFunctions and substituteSwitches walk the indexes 1..N.
        /// </summary>
        private int iMaxParam = 0;

        public Command(String[] args)
            : base(args, sSwitches)
        {

            // When the base parsing failed, none of the checks below run, so eError stays
            // dNo_Error and ErrorText reports through iErrorNum.
            if (bError == true)
                return;

            // The order matters. iMaxParam must be set before validate checks the pairs, and
            // validate must confirm each value exists before runFunctions reads it. Function
            // results must be stored before substituteSwitches copies values into the file names.
            // Substitution runs only when all three steps succeed.
            if (setMaxParam() == false) { bError = true; }
            else if (validate() == false) { bError = true; }
            else if (runFunctions() == false) { bError = true; }

            else substituteSwitches();

        }

        // General commands
        //
        public string HelpText
        {
            get
            {
                // Built from assembly metadata and the switch constants, so renaming a constant
                // changes the help text; the numbered parameter and value lines are written
                // literally.
                return ("\n" + AssemblyNameVersion + "\n" + AssemblyDescription + "\n" + AssemblyCopyright + "\n\n" +
                        AssemblyName + "\t" + CMD_SWITCH_CNF_S + "|" + CMD_SWITCH_CNF_L + " Filename\n" +
                        "\t[" + CMD_SWITCH_OUT_S + "|" + CMD_SWITCH_OUT_L + " Output file]\n" +
                        "\t[" + CMD_SWITCH_STL_S + "|" + CMD_SWITCH_STL_L + " Stylesheet]\n" +
                        "\t[-p1..n|--parameter1..n Parameter]\n" +
                        "\t[-v1..n|--value1..n Value]\n" +
                        "\t[" + CMD_SWITCH_ENC_S + "|" + CMD_SWITCH_ENC_L + " Clear text]\n" +
                        "\t[" + CMD_SWITCH_LOG_S + "|" + CMD_SWITCH_LOG_L + " Logfile]\n" +
                        "\t[" + CMD_SWITCH_VER_S + "|" + CMD_SWITCH_VER_L + "] [" + CMD_SWITCH_HLP_S + "|" + CMD_SWITCH_HLP_L + "]\n\n" +
                        "\tFilename:\tXML Configuration File to use.\n" +
                        "\tOutput file:\tOutput file name to use.\n" +
                        "\tStylesheet:\tXSL Stylesheet to use.\n" +
                        "\tParameter:\tParameter to substitute\n" +
                        "\t\t\tUse {Parameter} in Configuration file and command line.\n" +
                        "\tValue:\t\tValue to substitute.\n\t\t\tUse -p1 with -v1, -p2 with -v2 and so on.\n" +
                        "\tLogfile:\tLogfile to log to.\n\n" +
                        "\tDB: Use " + CMD_SWITCH_ENC_L + " to display encrypted user name & password.\n" +
                        "\tClear text:\tClear text be to shown encrypted.\n\n" +
                        "\t" + CMD_SWITCH_VER_L + ":\tOutput additional information to stdout and stderr.\n" +
                        "\t" + CMD_SWITCH_HLP_L + ":\t\tDisplay this help information.\n");

            }
        }

        public string AssemblyNameVersion
        {
            // Name and version of the assembly that contains this code, joined by " v".
            get { return (AssemblyName + " v" + AssemblyVersion); }
        }

        public string AssemblyName
        {
            get
            {
                // GetExecutingAssembly returns the assembly holding this class, which is not
                // necessarily the program that was started.
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                return (myAssembly.GetName().Name);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                return (myAssembly.GetName().Version.ToString());
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                AssemblyCopyrightAttribute myCopyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(AssemblyCopyrightAttribute));
                return (myCopyright.Copyright);
            }
        }

        public string AssemblyDescription
        {
            get
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                AssemblyDescriptionAttribute myDescription = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(AssemblyDescriptionAttribute));
                return (myDescription.Description);
            }
        }

        // Error commands
        //
        public override string ErrorText
        {
            get
            {
                // Codes 1 to 3 come from the base class's parsing and name the first offending
                // switch from lInvalidSwitches; any other number falls through to this class's
                // eError.
                switch (iErrorNum)
                {
                    case 1: return (string.Format(Data.LocalMsgText.err_shr_duplicate_switch, lInvalidSwitches[0]));
                    case 2: return (Data.LocalMsgText.err_shr_missing_switch);
                    case 3: return (string.Format(Data.LocalMsgText.err_shr_invalid_switch, lInvalidSwitches[0]));

                    default:
                        // dNo_Error and any unmapped value produce an empty string.
                        switch (eError)
                        {
                            case dbx_error_enum.dConfig_Not_Set: return (Data.LocalMsgText.err_dbx_config_mandatory);
                            case dbx_error_enum.dMissing_Config_Name: return (Data.LocalMsgText.err_dbx_missing_config_file);
                            // The message includes the path as given, read back through Config.
                            case dbx_error_enum.dConfig_File_Not_Exist: return (string.Format(Data.LocalMsgText.err_dbx_config_file_not_exist, Config));
                            case dbx_error_enum.dMissing_Output_Name: return (Data.LocalMsgText.err_dbx_missing_output_name);
                            case dbx_error_enum.dMissing_Stylesheet_Name: return (Data.LocalMsgText.err_dbx_missing_stylesheet_name);
                            case dbx_error_enum.dStylesheet_Not_Exist: return (string.Format(Data.LocalMsgText.err_dbx_stylesheet_not_exist, Stylesheet));
                            case dbx_error_enum.dMax_Parameter_Overflow: return (Data.LocalMsgText.err_dbx_parameter_overflow);
                            case dbx_error_enum.dMin_Parameter_Value: return (Data.LocalMsgText.err_dbx_min_parameter);
                            case dbx_error_enum.dMissing_Parameter: return (Data.LocalMsgText.err_dbx_missing_parameter);
                            case dbx_error_enum.dMissing_Parameter_Value: return (Data.LocalMsgText.err_dbx_missing_parameter_value);
                            case dbx_error_enum.dMissing_PassUser_To_Encrypt: return (Data.LocalMsgText.err_dbx_missing_encrypt_text);
                            case dbx_error_enum.dMissing_Logfile_Name: return (Data.LocalMsgText.err_dbx_missing_logfile);
                            case dbx_error_enum.dFunction_Call: return (Data.LocalMsgText.err_dbx_function_call);
                            default: return ("");
                        }
                }
            }
        }

        // Switch properties
        //
        public bool IsConfig
        {
            // True even when the switch has no text; validate uses Config to tell these cases
            // apart.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_CNF_S) || dSwitches.ContainsKey(CMD_SWITCH_CNF_L)) return (true); else return (false); }
        }

        public string Config
        {
            // When both forms are given, the short switch's value wins. An absent switch reads as
            // an empty string, so callers need IsConfig to tell it apart from an empty name.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_CNF_S)) return (dSwitches[CMD_SWITCH_CNF_S]); else if (dSwitches.ContainsKey(CMD_SWITCH_CNF_L)) return (dSwitches[CMD_SWITCH_CNF_L]); else return (""); }
        }

        public bool IsOutput
        {
            get { if (dSwitches.ContainsKey(CMD_SWITCH_OUT_S) || dSwitches.ContainsKey(CMD_SWITCH_OUT_L)) return (true); else return (false); }
        }

        public string Output
        {
            // Read after substituteSwitches has run, so any {parameter} markers are already
            // replaced; it uses the same short-first rule as Config.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_OUT_S)) return (dSwitches[CMD_SWITCH_OUT_S]); else if (dSwitches.ContainsKey(CMD_SWITCH_OUT_L)) return (dSwitches[CMD_SWITCH_OUT_L]); else return(""); }
        }

        public bool IsStylesheet
        {
            get { if (dSwitches.ContainsKey(CMD_SWITCH_STL_S) || dSwitches.ContainsKey(CMD_SWITCH_STL_L)) return (true); else return (false); }
        }

        public string Stylesheet
        {
            // The stylesheet path is never substituted and is returned as given.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_STL_S)) return (dSwitches[CMD_SWITCH_STL_S]); else if (dSwitches.ContainsKey(CMD_SWITCH_STL_L)) return (dSwitches[CMD_SWITCH_STL_L]); else return (""); }
        }

        public bool IsEncrypt
        {
            get { if (dSwitches.ContainsKey(CMD_SWITCH_ENC_S) || dSwitches.ContainsKey(CMD_SWITCH_ENC_L)) return (true); else return (false); }
        }

        public string EncryptText
        {
            // Holds the text to show encrypted; validate rejects the switch when it has no text.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_ENC_S)) return (dSwitches[CMD_SWITCH_ENC_S]); else if (dSwitches.ContainsKey(CMD_SWITCH_ENC_L)) return (dSwitches[CMD_SWITCH_ENC_L]); else return (""); }
        }

        public bool IsLogfile
        {
            get { if (dSwitches.ContainsKey(CMD_SWITCH_LOG_S) || dSwitches.ContainsKey(CMD_SWITCH_LOG_L)) return (true); else return (false); }
        }

        public string Logfile
        {
            // Like Output, this already carries substituted {parameter} markers.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_LOG_S)) return (dSwitches[CMD_SWITCH_LOG_S]); else if (dSwitches.ContainsKey(CMD_SWITCH_LOG_L)) return (dSwitches[CMD_SWITCH_LOG_L]); else return (""); }
        }

        public bool IsVerbose
        {
            // Only the exact keys "-v" and "--verbose" count, so numbered value switches such as
            // "-v1" do not turn verbose on.
            get { if (dSwitches.ContainsKey(CMD_SWITCH_VER_S) || dSwitches.ContainsKey(CMD_SWITCH_VER_L)) return (true); else return (false); }
        }

        public bool IsHelp
        {
            get { if (dSwitches.ContainsKey(CMD_SWITCH_HLP_S) || dSwitches.ContainsKey(CMD_SWITCH_HLP_L)) return (true); else return (false); }
        }

        public int ParameterCount
        {
            // This is the highest index, not the number of switches; validate requires every index
            // from 1 to N, so after a successful construction the two agree.
            get { return (iMaxParam); }
        }

        public bool IsParameter()
        {
            // True once any numbered parameter above zero has been seen.
            if (iMaxParam > 0) return (true); else return (false);
        }

        public bool IsParameter(int parmnum)
        {
            // Builds "--parameterN" and "-pN". Unlike Config, the long form is checked first here,
            // and the same holds in Parameter, IsValue and Value.
            string clong = CMD_SWITCH_PRM_L.Trim('#') + parmnum.ToString();
            string cshort = CMD_SWITCH_PRM_S.Trim('#') + parmnum.ToString();

            if (dSwitches.ContainsKey(clong)) return (true);
            else if (dSwitches.ContainsKey(cshort)) return (true);
            else return (false);

        }

        public string Parameter(int parmnum)
        {
            string clong = CMD_SWITCH_PRM_L.Trim('#') + parmnum.ToString();
            string cshort = CMD_SWITCH_PRM_S.Trim('#') + parmnum.ToString();

            if (dSwitches.ContainsKey(clong)) return (dSwitches[clong]);
            else if (dSwitches.ContainsKey(cshort)) return (dSwitches[cshort]);
            else return ("");

        }

        public bool IsValue(int valuenum)
        {
            string clong = CMD_SWITCH_VAL_L.Trim('#') + valuenum.ToString();
            string cshort = CMD_SWITCH_VAL_S.Trim('#') + valuenum.ToString();

            if (dSwitches.ContainsKey(clong)) return (true);
            else if (dSwitches.ContainsKey(cshort)) return (true);
            else return (false);

        }

        public string Value(int valuenum)
        {
            string clong = CMD_SWITCH_VAL_L.Trim('#') + valuenum.ToString();
            string cshort = CMD_SWITCH_VAL_S.Trim('#') + valuenum.ToString();

            if (dSwitches.ContainsKey(clong)) return (dSwitches[clong]);
            else if (dSwitches.ContainsKey(cshort)) return (dSwitches[cshort]);
            else return ("");

        }

        // Private Commands
        //
        private bool validate()
        {
            bool bRetVal = false;

            // The configuration switch is mandatory unless the run only encrypts text or shows
            // help.
            if (IsConfig == false && IsEncrypt == false && IsHelp == false) { eError = dbx_error_enum.dConfig_Not_Set; return (bRetVal); }
            else
            {
                // Checks run in a fixed order; the first failure sets eError and returns false. A
                // file's existence is checked with Share.Data.File.Exists only after its name is
                // known to be non-empty.
                if ( IsConfig && Config == "" ) { eError = dbx_error_enum.dMissing_Config_Name; return (bRetVal); }
                else if ( IsConfig && Share.Data.File.Exists(Config) == false ) { eError = dbx_error_enum.dConfig_File_Not_Exist; return (bRetVal); }
                else if ( IsOutput && Output == "" ) { eError = dbx_error_enum.dMissing_Output_Name; return (bRetVal); }
                else if ( IsStylesheet && Stylesheet == "" ) { eError = dbx_error_enum.dMissing_Stylesheet_Name; return (bRetVal); }
                else if ( IsStylesheet && Share.Data.File.Exists(Stylesheet) == false ) { eError = dbx_error_enum.dStylesheet_Not_Exist; return (bRetVal); }
                else {
                    if ( IsParameter() == true ) {
                        // Index 0 is rejected, but this line runs only when some index above zero
                        // also exists, because iMaxParam starts at 0.
                        if ( IsParameter(0) == true ) { eError = dbx_error_enum.dMin_Parameter_Value; return (bRetVal); }
                        // Every index up to the highest needs both a non-empty parameter and a
                        // non-empty value. Example: -p1 a -v1 x -p3 b -v3 y gives iMaxParam 3, and
                        // index 2 fails with dMissing_Parameter.
                        for ( int iLoop = 1; iLoop <= iMaxParam; iLoop++ ) {
                            if ( IsParameter(iLoop) == false || Parameter(iLoop) == "" ) { eError = dbx_error_enum.dMissing_Parameter; return (bRetVal); }
                            if ( IsValue(iLoop) == false || Value(iLoop) == "" ) { eError = dbx_error_enum.dMissing_Parameter_Value; return (bRetVal); }
                        }
                    }
                    // Encryption text and log file name are checked only after all parameters
                    // pass.
                    if ( IsEncrypt == true && EncryptText == "" ) { eError = dbx_error_enum.dMissing_PassUser_To_Encrypt; return (bRetVal); }
                    else if ( IsLogfile == true && Logfile == "" ) { eError = dbx_error_enum.dMissing_Logfile_Name; return (bRetVal); }
                    else bRetVal = true;
                }
            }
            return (bRetVal);
        }
        
        private bool setMaxParam()
        {
            // Scans every switch key for numbered parameter switches and keeps the largest index;
            // all other keys are ignored.
            string clong = CMD_SWITCH_PRM_L.Trim('#');
            string cshort = CMD_SWITCH_PRM_S.Trim('#');
            int iMax = 0;
            bool retVal = false;
        
            foreach (string sKey in dSwitches.Keys) {
                // Trim strips digits from both ends, so "--parameter12" becomes "--parameter" and
                // matches, while unrelated keys do not.
                string sCompare = sKey.Trim('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                if (sCompare == clong || sCompare == cshort) {
                    string cTmp = "";
                    // Collects the trailing run of digits from the end, giving "12" for
                    // "--parameter12"; a bare "-p" yields an empty string and is skipped.
                    for (int iLoop = sKey.Length - 1; iLoop >= 0; iLoop--)
                    {
                        if ("0123456789".IndexOf(sKey[iLoop]) > -1) cTmp = sKey[iLoop] + cTmp;
                        else break;
                    }
                    if (cTmp.Length > 0) {
                        try {
                            // Only digits reach this call, so it fails only when the number is
                            // above int.MaxValue, as with "-p99999999999".
                            int iParmID = Convert.ToInt32(cTmp);
                            if (iParmID > iMax) iMax = iParmID;
                        } catch { eError = dbx_error_enum.dMax_Parameter_Overflow; return (retVal); }  // If we dont have a number
                    }
                }
            }
            // Stays 0 when no numbered parameter exists, which makes IsParameter() false and skips
            // all parameter handling.
            iMaxParam = iMax;
            retVal = true;
            return (retVal);
        }

        private void substituteSwitches()
        {
            // Only the output and log file names are rewritten here; the config and stylesheet
            // paths are used as given.
            if (IsParameter() && (IsOutput || IsLogfile)) {
                for (int iLoop = 1; iLoop <= iMaxParam; iLoop++) {
                    if (IsOutput) {
                        // Each "{name}" marker for parameter i is replaced by value i, in index
                        // order. Example: -o "out_{region}.xml" -p1 region -v1 north gives
                        // "out_north.xml". A value that contains a later parameter's marker is
                        // replaced again on a later pass. Only the short key is updated when both
                        // forms exist, which matches the short-first Output getter.
                        if (dSwitches.ContainsKey(CMD_SWITCH_OUT_S)) dSwitches[CMD_SWITCH_OUT_S] = dSwitches[CMD_SWITCH_OUT_S].Replace("{" + Parameter(iLoop) + "}", Value(iLoop));
                        else if (dSwitches.ContainsKey(CMD_SWITCH_OUT_L)) dSwitches[CMD_SWITCH_OUT_L] = dSwitches[CMD_SWITCH_OUT_L].Replace("{" + Parameter(iLoop) + "}", Value(iLoop));
                    }
                    // The same replacement is applied to the log file name, with the same
                    // short-first choice of key.
                    if (IsLogfile) {
                        if (dSwitches.ContainsKey(CMD_SWITCH_LOG_S)) dSwitches[CMD_SWITCH_LOG_S] = dSwitches[CMD_SWITCH_LOG_S].Replace("{" + Parameter(iLoop) + "}", Value(iLoop));
                        else if (dSwitches.ContainsKey(CMD_SWITCH_LOG_L)) dSwitches[CMD_SWITCH_LOG_L] = dSwitches[CMD_SWITCH_LOG_L].Replace("{" + Parameter(iLoop) + "}", Value(iLoop));
                    }

                }
            }
        }

        private bool runFunctions()
        {
            bool bRetVal = false;

            if (IsParameter()) {    // Check for function call
                for (int iLoop = 1; iLoop <= iMaxParam; iLoop++) {
                    // Only a value that starts with '@' and has '(' before ')' is treated as a
                    // call, for example "@Upper('abc')"; any other value stays literal text.
                    string sVal = Value(iLoop).Trim();

                    if (sVal.Length > 3 && sVal[0] == '@' && sVal.IndexOf('(') > -1 & sVal.IndexOf(')') > -1 && sVal.IndexOf('(') < sVal.IndexOf(')') && sVal.IndexOf('(') > sVal.IndexOf('@')) {
                        // The name is the text between '@' and '('. For "@Upper('abc')", '(' sits
                        // at 6 in sVal; with the leading '@' trimmed, Substring(0, 5) gives
                        // "Upper".
                        string sFunc = sVal.Trim('@').Substring(0, sVal.IndexOf('(') - 1).Trim();
                        // sParm runs from the first '(' to the end. Trim then strips all
                        // surrounding parentheses, so "('abc')" becomes "'abc'".
                        string sParm = sVal.Substring(sVal.IndexOf('(')).Trim();
                        string sFuncParm = sParm.Trim('(', ')');
                        // At most 128 arguments are parsed; the while condition ignores any beyond
                        // that.
                        string[] sFuncParms = new string[128];
                        int iFuncParmCount = 0, i = 0;

                        if (sFuncParm.Length > 0) {
                            // i indexes sFuncParm and is advanced by recurseString. A bare comma
                            // adds an empty argument, and leading spaces are skipped. An unquoted
                            // argument is read up to the next comma and keeps any trailing spaces.
                            // Trace: "a,,b" gives "a", "", "b".
                            while (i < sFuncParm.Length && iFuncParmCount < 128) {
                                // For a quoted argument, the opening quote is skipped, text is
                                // read up to the matching quote, and the second call discards
                                // everything through the next comma. Trace: "'a,b', x" gives "a,b"
                                // and then "x".
                                if (sFuncParm[i] == '\'') { i++; sFuncParms[iFuncParmCount] = recurseString(sFuncParm.Substring(i), '\'', ref i); recurseString(sFuncParm.Substring(i), ',', ref i); iFuncParmCount++; }
                                else if (sFuncParm[i] == '"') { i++; sFuncParms[iFuncParmCount] = recurseString(sFuncParm.Substring(i), '"', ref i); recurseString(sFuncParm.Substring(i), ',', ref i); iFuncParmCount++; }
                                else if (sFuncParm[i] == ',') { i++; sFuncParms[iFuncParmCount] = ""; iFuncParmCount++; }
                                else if (sFuncParm[i] == ' ') { i++; }
                                else { sFuncParms[iFuncParmCount] = recurseString(sFuncParm.Substring(i), ',', ref i); iFuncParmCount++; }
                            }
                        }

                        // RUN FUNCTION
                        string sResult = "";

                        //     VALUE SWITCHES
                        //
                        string clong = CMD_SWITCH_VAL_L.Trim('#') + iLoop.ToString();
                        // The result is written to this index's value switch, long key first, as
                        // Value reads it.
                        string cshort = CMD_SWITCH_VAL_S.Trim('#') + iLoop.ToString();

                        try
                        {
                            // Check for DLL first
                            //
                            Assembly myAssembly = null;
                            // AppSettings[sFunc] names the assembly file, and LoadFrom tries that
                            // path as given. If that throws for any reason, including a missing
                            // setting, the same name is retried in the executing assembly's
                            // directory.
                            try { myAssembly = Assembly.LoadFrom(System.Configuration.ConfigurationManager.AppSettings[sFunc]); }
                            catch
                            {

                                string sLibName = VELLERO.CommunicationGrid.Share.Data.File.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                sLibName += System.IO.Path.DirectorySeparatorChar + System.Configuration.ConfigurationManager.AppSettings[sFunc];

                                myAssembly = Assembly.LoadFrom(sLibName);
                            }

                            // GetTypes forces every type to load, so a faulty assembly throws here
                            // into the outer catch.
                            myAssembly.GetTypes();

                            // The type must be named "VELLERO.CommunicationGrid.Function." plus
                            // the function name and implement IFunction. A missing type gives null
                            // and Run then throws; a wrong type fails the cast. Both cases end in
                            // the catch below.
                            VELLERO.CommunicationGrid.Share.Interface.IFunction RunFunction = (VELLERO.CommunicationGrid.Share.Interface.IFunction)myAssembly.CreateInstance("VELLERO.CommunicationGrid.Function." + sFunc);

                            // Copies only the parsed arguments, so Run gets an array exactly as
                            // long as the argument count.
                            string[] parameters = new string[iFuncParmCount];
                            for (int i2 = 0; i2 < iFuncParmCount; i2++)
                                parameters[i2] = sFuncParms[i2];

                            sResult = RunFunction.Run(parameters);

                            // The result replaces the "@Name(...)" text, so Value and
                            // substituteSwitches see the result afterwards.
                            if (dSwitches.ContainsKey(clong)) dSwitches[clong] = sResult;
                            else if (dSwitches.ContainsKey(cshort)) dSwitches[cshort] = sResult;
                        }
                        catch
                        {
                            // Any failure marks the value "ERR", sets dFunction_Call and returns
                            // false at once, so later values are not evaluated and the constructor
                            // sets bError.
                            if (dSwitches.ContainsKey(clong)) dSwitches[clong] = "ERR";
                            else if (dSwitches.ContainsKey(cshort)) dSwitches[cshort] = "ERR";

                            eError = dbx_error_enum.dFunction_Call;
                            return (bRetVal);
                        }

                    }
                }
            }
            // Also reached when no value is a function call.
            bRetVal = true;
            return (bRetVal);
        }

        private string recurseString(string sSearch, char cEnd, ref int iPosition)
        {
            // Returns sSearch up to, but not including, the first cEnd, and adds one to iPosition
            // for each character examined, counting cEnd when it is found. Without cEnd, the whole
            // string is returned and consumed. Example: ("ab'c", '\'') returns "ab" and adds 3.
            // Each character adds one level of recursion.
            if (sSearch.Length == 0) return ("");
            else
            {
                iPosition++;
                // iPosition has already counted the terminator, so the caller resumes just after
                // it.
                if (sSearch[0] == cEnd) return ("");
                else if (sSearch.Length == 1) return (sSearch[0].ToString());
                else return (sSearch[0] + recurseString(sSearch.Substring(1), cEnd, ref iPosition));
            }
        }

    }
}
