namespace VELLERO.CommunicationGrid.Share.Interface
{
  /// <summary>
  /// A function that computes a parameter value, loaded from a function library.</summary>
  public interface IFunction
  {
    /// <summary>
    /// Runs the function.</summary>
    /// <param name="parameters">
    /// The arguments of the function call.</param>
    /// <returns>
    /// The parameter value.</returns>
    string Run(string[] parameters);
  } // end interface IFunction
} // end Interface
