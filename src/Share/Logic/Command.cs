using System;
using System.Collections.Generic;

namespace VELLERO.CommunicationGrid.Share.Logic
{
  /// <summary>
  /// Base class for the command line of a Grid program: parses the arguments into switches and their values.</summary>
  public abstract class Command
  {
    protected Dictionary<string, string> dSwitches = new Dictionary<string, string>();
    protected bool bError = false;
    protected int iErrorNum = 0;
    protected List<string> lInvalidSwitches = new List<string>();
    private string[] sKnownSwitches;

    /// <summary>
    /// Parses the arguments.</summary>
    /// <param name="args">
    /// Program arguments.</param>
    /// <param name="switches">
    /// Known switches; a switch ending in '#' stands for the same switch followed by a number.</param>
    public Command(string[] args, string[] switches)
    {
      sKnownSwitches = switches;
      for (int iLoop = 0; iLoop < args.Length; iLoop++)
      {
        string sSwitch = args[iLoop];
        if (!isSwitch(sSwitch))
        {
          // Neither a switch nor the value of a switch
          setError(3, sSwitch);
          continue;
        }
        if (dSwitches.ContainsKey(sSwitch)) setError(1, sSwitch);
        // The value is the next argument, when it is no switch
        if (iLoop + 1 < args.Length && !isSwitch(args[iLoop + 1])) dSwitches[sSwitch] = args[++iLoop];
        else dSwitches[sSwitch] = "";
      } // end for
      if (dSwitches.Count == 0)
      {
        bError = true;
        iErrorNum = 2;
      }
    }

    /// <summary>
    /// Returns <c>'true'</c> if the command line has errors.</summary>
    public bool IsError
    {
      get { return bError; }
    }

    /// <summary>
    /// Returns a <c>Error Text</c> string describing the problem.</summary>
    public abstract string ErrorText
    {
      get;
    }

    private bool isSwitch(string sArg)
    {
      if (Array.IndexOf(sKnownSwitches, sArg) > -1) return true;
      string sStem = sArg.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
      return sStem.Length < sArg.Length && Array.IndexOf(sKnownSwitches, sStem + "#") > -1;
    }

    private void setError(int iNum, string sSwitch)
    {
      // The first error found is the one reported
      if (!bError) iErrorNum = iNum;
      bError = true;
      lInvalidSwitches.Add(sSwitch);
    }
  } // end class Command
} // end Logic
