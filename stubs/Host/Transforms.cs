// Stand-in for the host program's compile-time transform interface that the plug-in implements.
namespace NationalInstruments.Dfir.Transforms
{
  using NationalInstruments.DataTypes;

  /// <summary>Rewrites the graph in front of a method call's reference input before the call is compiled.</summary>
  public interface IReferenceTerminalPreamble
  {
    bool ShouldExecute(NIType terminalType);

    void ExecutePreamble(Terminal referenceTerminal, Terminal errorInputTerminal);
  }
}
