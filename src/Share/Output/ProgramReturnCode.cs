namespace VELLERO.CommunicationGrid.Share.Output
{
  /// <summary>
  /// The return code of a Grid program.</summary>
  public static class ProgramReturnCode
  {
    /// <summary>
    /// The kinds of program end, in the order of their return codes 0 to 3.</summary>
    public enum program_return_codes_enum { prcNo_Error, prcError, prcEmptyResult, prcUnknown };

    /// <summary>
    /// The kind of program end.</summary>
    public static program_return_codes_enum Error = program_return_codes_enum.prcNo_Error;

    /// <summary>
    /// Returns the program return code of <c>Error</c>.</summary>
    public static int ReturnCode
    {
      get { return (int)Error; }
    }
  } // end class ProgramReturnCode
} // end Output
