namespace NationalInstruments.UsrpHost.Refnum.Dfir
{
  using NationalInstruments.Dfir;
  using NationalInstruments.Dfir.Transforms;
  using NationalInstruments.VI.Dfir;
  using System.ComponentModel.Composition;
  using System.Diagnostics.CodeAnalysis;
  using NationalInstruments.CommonModel;
  using NationalInstruments.DataTypes;

  /// <summary>
  /// Provides a way to compile the refnum to a session method call. Also known as a reference input.
  /// </summary>
  [Export(typeof(IReferenceTerminalPreamble))]
  [PartMetadata("ExportIdentifier", "ProductLevel:Base")]
  public class RefnumToSessionMethodCallReferenceTerminalPreamble : IReferenceTerminalPreamble
  {
    /// <summary>
    /// Returns whether the preamble should execute
    /// </summary>
    /// <param name="terminalType">The type of the terminal to be compiled.</param>
    /// <returns>Whether the preamble should execute.</returns>
    public bool ShouldExecute(NIType terminalType)
    {
      // Only USRP UDR refnum terminals are rewritten by this preamble.
      return CompilationUtility.IsUsrpRefnumType(terminalType);
    }

    /// <summary>
    /// Executes the terminal replacement
    /// </summary>
    /// <param name="referenceTerminal">The terminal being compiled.</param>
    /// <param name="errorInputTerminal">The error input terminal of the method this terminal is being compiled to, if applicable. Allows the reference terminal to connect its error input to errors generated while running its compiled blueprint, i.e. if the Cast method fails due to an invalid cast, or the Constructor fails due to improper initialization.</param>
    /// <remarks> Returning the ShouldExecute in a ShouldCompile method is a typical and sufficient implementation. Ultimately the replacement terminal, which is returned by GetReplacementTerminal(), is responsible for what it will be compiling for.</remarks>
    public void ExecutePreamble(Terminal referenceTerminal, Terminal errorInputTerminal)
    {
      // This is supposed to compile inputs of integer types only.
      if (referenceTerminal.DataType.IsInteger())
      {
        // The rewrite is refnum, then session, then U32, feeding the original terminal, so the
        // native call receives a 32-bit session handle.
        RefnumToSessionPrimitive refnumToSession = RefnumToSessionPrimitive.Create(referenceTerminal.ParentDiagram);
        ToUnsigned32BitIntegerPrimitive toUnsigned = ToUnsigned32BitIntegerPrimitive.Create(referenceTerminal.ParentDiagram);
        WiringHelpers.WireTogether(refnumToSession.SessionTerminal, toUnsigned.NumberTerminal);
        WiringHelpers.WireTogether(referenceTerminal.ConnectedTerminal, refnumToSession.RefnumTerminal);
        // Non-integer terminals are left untouched.
        WiringHelpers.WireTogether(toUnsigned.UnsignedThirtyTwoBitIntegerTerminal, referenceTerminal);
      }
    }
  }
}
