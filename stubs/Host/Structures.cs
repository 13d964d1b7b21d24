// Stand-in for the host program's case structure, with its selector and tunnels.
namespace NationalInstruments.Dfir
{
  using System.Collections.Generic;
  using NationalInstruments.CommonModel;
  using NationalInstruments.DataTypes;

  /// <summary>How an output tunnel passes on the values it gets.</summary>
  public enum TunnelMode
  {
    LastValue,
  }

  /// <summary>Runs the one of its diagrams whose range holds the selector's value.</summary>
  public class CaseStructure : Node
  {
    private CaseStructure(Diagram diagram) : base(diagram)
    {
      Selector = new CaseSelector(diagram);
    }

    public List<Diagram> Diagrams { get; } = new List<Diagram>();
    public CaseSelector Selector { get; }

    /// <summary>Creates the structure with its first diagram.</summary>
    public static CaseStructure Create(Diagram diagram)
    {
      var caseStructure = new CaseStructure(diagram);
      caseStructure.CreateDiagram();
      return caseStructure;
    }

    public Diagram CreateDiagram()
    {
      Diagrams.Add(new Diagram { Index = Diagrams.Count });
      return Diagrams[^1];
    }

    /// <summary>Creates a tunnel with an outer terminal on the parent diagram and an inner terminal in each diagram.</summary>
    public Tunnel CreateTunnel(Direction direction, TunnelMode tunnelMode, NIType outerType, NIType innerType) => new Tunnel(this, direction, outerType, innerType);
  }

  /// <summary>A case structure's selector: its outer terminal takes the value, and its ranges tie values to diagrams.</summary>
  public class CaseSelector : Node
  {
    internal CaseSelector(Diagram diagram) : base(diagram)
    {
      AddInput("selector");
    }

    /// <summary>Gets the ranges, each with the index of the diagram that it selects.</summary>
    public List<(int DiagramIndex, DataRange Range)> Ranges { get; } = new List<(int, DataRange)>();

    public void SetDataType(NIType dataType) => Terminals[0].DataType = dataType;

    public void CreateRange(int diagramIndex, DataRange range) => Ranges.Add((diagramIndex, range));

    public Terminal GetOuterTerminal(int index) => Terminals[index];
  }

  /// <summary>
  /// Carries a value across a case structure's border: an input tunnel's outer terminal is an input
  /// and its inner ones are outputs; an output tunnel the other way round.
  /// </summary>
  public class Tunnel : Node
  {
    internal Tunnel(CaseStructure caseStructure, Direction direction, NIType outerType, NIType innerType) : base(caseStructure.ParentDiagram)
    {
      AddTerminal("outer", direction, outerType, ParentDiagram);
      foreach (var diagram in caseStructure.Diagrams)
      {
        AddTerminal("inner " + diagram.Index, direction == Direction.Input ? Direction.Output : Direction.Input, innerType, diagram);
      }
    }

    public Terminal GetOuterTerminal() => Terminals[0];

    public Terminal GetInnerTerminal(int diagramIndex) => Terminals[diagramIndex + 1];
  }
}
