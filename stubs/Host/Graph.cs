// Stand-in for the host program's dataflow graph: diagrams, nodes, terminals and wires.
namespace NationalInstruments.Dfir
{
  using System.Collections.Generic;
  using System.Linq;
  using NationalInstruments.DataTypes;

  /// <summary>The nodes of one dataflow graph, or of one case of a structure.</summary>
  public class Diagram
  {
    public List<Node> Nodes { get; } = new List<Node>();

    /// <summary>Gets this diagram's place among its structure's diagrams; 0 for a top-level diagram.</summary>
    public int Index { get; internal set; }
  }

  /// <summary>Which way data crosses a terminal or a tunnel.</summary>
  public enum Direction
  {
    Input,
    Output,
  }

  /// <summary>A connection point of a node. An input is fed by at most one output.</summary>
  public class Terminal
  {
    internal Terminal(Node parentNode, Diagram parentDiagram, string name, Direction direction, NIType dataType)
    {
      ParentNode = parentNode;
      ParentDiagram = parentDiagram;
      Name = name;
      Direction = direction;
      DataType = dataType;
    }

    public Node ParentNode { get; }
    public Diagram ParentDiagram { get; }
    public string Name { get; }
    public Direction Direction { get; }
    public NIType DataType { get; internal set; }

    /// <summary>Gets the output that feeds this input, or null while it is unwired.</summary>
    public Terminal ConnectedTerminal { get; internal set; }

    public override string ToString() => ParentNode + "." + Name;
  }

  /// <summary>A node on a diagram, with its terminals.</summary>
  public abstract class Node
  {
    protected Node(Diagram parentDiagram)
    {
      ParentDiagram = parentDiagram;
      parentDiagram.Nodes.Add(this);
    }

    public Diagram ParentDiagram { get; }
    public List<Terminal> Terminals { get; } = new List<Terminal>();
    public List<Terminal> InputTerminals => Terminals.Where(terminal => terminal.Direction == Direction.Input).ToList();
    public List<Terminal> OutputTerminals => Terminals.Where(terminal => terminal.Direction == Direction.Output).ToList();

    public override string ToString() => GetType().Name + "#" + ParentDiagram.Nodes.IndexOf(this);

    protected Terminal AddInput(string name, NIType dataType = null) => AddTerminal(name, Direction.Input, dataType, ParentDiagram);

    protected Terminal AddOutput(string name, NIType dataType = null) => AddTerminal(name, Direction.Output, dataType, ParentDiagram);

    protected Terminal AddTerminal(string name, Direction direction, NIType dataType, Diagram diagram)
    {
      var terminal = new Terminal(this, diagram, name, direction, dataType);
      Terminals.Add(terminal);
      return terminal;
    }
  }

  /// <summary>Draws wires.</summary>
  public static class WiringHelpers
  {
    /// <summary>Feeds the sink from the source, in place of any earlier wire into the sink.</summary>
    public static void WireTogether(Terminal source, Terminal sink) => sink.ConnectedTerminal = source;
  }
}
