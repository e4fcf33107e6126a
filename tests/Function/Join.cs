namespace VELLERO.CommunicationGrid.Function
{
  /// <summary>
  /// Joins its arguments with '-'.</summary>
  public class Join : VELLERO.CommunicationGrid.Share.Interface.IFunction
  {
    public string Run(string[] parameters)
    {
      return string.Join("-", parameters);
    }
  } // end class Join
} // end Function
