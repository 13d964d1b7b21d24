namespace NationalInstruments.UsrpHost.Refnum.Dfir
{
  using NationalInstruments.CommonModel;
  using NationalInstruments.Core;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Linking;
  using NationalInstruments.UsrpHost.Common;
  using NationalInstruments.VI.Dfir;
  using System;
  using System.Linq;

  /// <summary>
  /// pre_amble and post_amble utilities that are called on many of the previously defined preambles and postambles
  /// </summary>
  internal static class CompilationUtility
  {
    /// <summary>
    /// Creates a boolean case represented by a case structure Node and two diagrams. First diagram is for true, second for false. The Case structure is returned, while the others are out parameters.
    /// </summary>
    /// <param name="diagram">The diagram that the created Node belongs to.</param>
    /// <param name="trueDiagram">One of the two diagrams, the TRUE diagram will always come first on the Diagrams list.</param>
    /// <param name="falseDiagram">The other diagram, the FALSE diagram will always come last on the array.</param>
    /// <returns>Returns the case structure.</returns>
    internal static CaseStructure CreateBooleanCaseStructure(Diagram diagram, out Diagram trueDiagram, out Diagram falseDiagram)
    {
      // Creates a case structure with two diagrams within, one for failure, another for a success.
      CaseStructure caseStructure = CaseStructure.Create(diagram);
      // Two diagrams are expected after this call, indexes 0 and 1, which are used as true and
      // false.
      caseStructure.CreateDiagram();
      trueDiagram = caseStructure.Diagrams[0];
      falseDiagram = caseStructure.Diagrams[1];

      // The selector must be Boolean before true and false ranges can be attached to it.
      caseStructure.Selector.SetDataType(PFTypes.Boolean);
      caseStructure.Selector.CreateRange(trueDiagram.Index, DataRange.CreateSingleValueRange(true));
      caseStructure.Selector.CreateRange(falseDiagram.Index, DataRange.CreateSingleValueRange(false));
      return caseStructure;
    }

    /// <summary>
    /// Detects if an object is a UDR Refnum
    /// </summary>
    /// <param name="type">The NIType to check for UDR refnumness</param>
    /// <returns>Weather or not the NIType is a UDR refnum</returns>
    internal static bool IsUsrpRefnumType(NIType type)
    {
      // Only the namespace is compared, so any class in that UDR namespace matches.
      return type.IsOfUdrNamespace(UsrpRefnumConstants.UdrNamespace);
    }
  }
}
