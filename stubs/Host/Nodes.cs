// Stand-in for the host program's dataflow nodes: method calls, constants, and the array, string and cluster nodes.
namespace NationalInstruments.Dfir
{
  using System.Collections.Generic;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Linking;

  /// <summary>The input and the output terminal of one method parameter; a value parameter has no output.</summary>
  public record TerminalInfo(Terminal Input, Terminal Output);

  /// <summary>A call of a method type, with error terminals.</summary>
  public class MethodCall : Node
  {
    private readonly Dictionary<NIParameter, TerminalInfo> _terminalInfos = new Dictionary<NIParameter, TerminalInfo>();

    private MethodCall(Diagram diagram, NIType methodType, ExtendedQualifiedName methodName) : base(diagram)
    {
      MethodType = methodType;
      MethodName = methodName;
      AddInput("#ei", PFTypes.Error);
      AddOutput("#eo", PFTypes.Error);
    }

    public NIType MethodType { get; }
    public ExtendedQualifiedName MethodName { get; }

    /// <summary>Creates the call with its error terminals #ei and #eo; UpdateTerminals adds the rest.</summary>
    public static MethodCall CreateWithErrorTerminals(Diagram diagram, NIType methodType, ExtendedQualifiedName methodName) => new MethodCall(diagram, methodType, methodName);

    /// <summary>Adds the output return and, per parameter, NAME, or NAME in and NAME out for an in/out one.</summary>
    public void UpdateTerminals()
    {
      AddOutput("return", MethodType.ReturnType);
      foreach (var parameter in MethodType.GetParameters())
      {
        _terminalInfos[parameter] = parameter.IsInOut
          ? new TerminalInfo(AddInput(parameter.Name + " in", parameter.DataType), AddOutput(parameter.Name + " out", parameter.DataType))
          : new TerminalInfo(AddInput(parameter.Name, parameter.DataType), null);
      }
    }

    public TerminalInfo GetTerminalInfo(NIParameter parameter) => _terminalInfos[parameter];

    public override string ToString() => base.ToString() + " " + MethodName;
  }

  /// <summary>A constant value.</summary>
  public class Constant : Node
  {
    private Constant(Diagram diagram, object value, NIType type) : base(diagram)
    {
      Value = value;
      OutputTerminal = AddOutput("value", type);
    }

    public object Value { get; }
    public Terminal OutputTerminal { get; }

    public static Constant Create(Diagram diagram, object value, NIType type) => new Constant(diagram, value, type);

    public static Constant CreateConstantWithDefaultValue(Diagram diagram, NIType type) => new Constant(diagram, type.DefaultValue, type);

    public override string ToString() => base.ToString() + " " + (Value is string text ? (text.Length > 16 ? text.Length + " characters" : "\"" + text.Replace("\n", "\\n") + "\"") : Value);
  }

  /// <summary>Joins its input strings in order.</summary>
  public class ConcatenateNode : Node
  {
    private ConcatenateNode(Diagram diagram, int inputCount) : base(diagram)
    {
      for (var i = 0; i < inputCount; i++)
      {
        AddInput("string " + i, PFTypes.String);
      }

      StringOutTerminal = AddOutput("concatenated string", PFTypes.String);
    }

    public Terminal StringOutTerminal { get; }

    public static ConcatenateNode Create(Diagram diagram, int inputCount) => new ConcatenateNode(diagram, inputCount);

    public Terminal GetInputTerminal(int index) => Terminals[index];
  }

  /// <summary>Makes an array of the given dimension sizes, each element the given element.</summary>
  public class InitializeArrayNode : Node
  {
    private InitializeArrayNode(Diagram diagram, int dimensionCount) : base(diagram)
    {
      ElementTerminal = AddInput("element");
      for (var i = 0; i < dimensionCount; i++)
      {
        AddInput("dimension size " + i, PFTypes.Int32);
      }

      ArrayOutTerminal = AddOutput("initialized array");
    }

    public Terminal ElementTerminal { get; }
    public Terminal ArrayOutTerminal { get; }

    public static InitializeArrayNode Create(Diagram diagram, int dimensionCount) => new InitializeArrayNode(diagram, dimensionCount);

    public Terminal GetDimensionTerminal(int index) => Terminals[index + 1];
  }

  /// <summary>One field that a property node reads or writes.</summary>
  public record PropertyItem(Terminal Terminal);

  /// <summary>Reads or writes fields of an instance by name, and passes the instance on.</summary>
  public class PropertyNode : Node
  {
    private PropertyNode(Diagram diagram, NIType instanceType, bool createErrorTerminals) : base(diagram)
    {
      InstanceInTerminal = AddInput("instance in", instanceType);
      InstanceOutTerminal = AddOutput("instance out", instanceType);
      if (createErrorTerminals)
      {
        AddInput("#ei", PFTypes.Error);
        AddOutput("#eo", PFTypes.Error);
      }
    }

    public Terminal InstanceInTerminal { get; }
    public Terminal InstanceOutTerminal { get; }
    public bool PullInstanceTypeFromConnectedTerminal { get; set; } = true;
    public List<PropertyItem> PropertyItems { get; } = new List<PropertyItem>();

    public static PropertyNode Create(Diagram diagram, NIType instanceType, bool createErrorTerminals) => new PropertyNode(diagram, instanceType, createErrorTerminals);

    /// <summary>Adds a field: an output when it is read, an input when it is written.</summary>
    public void AddPropertyItem(NIFieldAccessPolicies accessPolicy, NIType fieldType, string fieldName)
    {
      PropertyItems.Add(new PropertyItem(accessPolicy == NIFieldAccessPolicies.Read ? AddOutput(fieldName, fieldType) : AddInput(fieldName, fieldType)));
    }
  }
}
