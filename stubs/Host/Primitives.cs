// Stand-in for the host program's primitive nodes that the plug-in places.
namespace NationalInstruments.VI.Dfir
{
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;

  /// <summary>Gives the session that a refnum stands for.</summary>
  public class RefnumToSessionPrimitive : Node
  {
    private RefnumToSessionPrimitive(Diagram diagram) : base(diagram)
    {
      RefnumTerminal = AddInput("refnum");
      SessionTerminal = AddOutput("session");
    }

    public Terminal RefnumTerminal { get; }
    public Terminal SessionTerminal { get; }

    public static RefnumToSessionPrimitive Create(Diagram diagram) => new RefnumToSessionPrimitive(diagram);
  }

  /// <summary>Converts a number to UInt32.</summary>
  public class ToUnsigned32BitIntegerPrimitive : Node
  {
    private ToUnsigned32BitIntegerPrimitive(Diagram diagram) : base(diagram)
    {
      NumberTerminal = AddInput("number");
      UnsignedThirtyTwoBitIntegerTerminal = AddOutput("unsigned 32-bit integer", PFTypes.UInt32);
    }

    public Terminal NumberTerminal { get; }
    public Terminal UnsignedThirtyTwoBitIntegerTerminal { get; }

    public static ToUnsigned32BitIntegerPrimitive Create(Diagram diagram) => new ToUnsigned32BitIntegerPrimitive(diagram);
  }

  /// <summary>Tells whether x is not 0.</summary>
  public class IsNotEqualTo0Primitive : Node
  {
    private IsNotEqualTo0Primitive(Diagram diagram) : base(diagram)
    {
      XTerminal = AddInput("x");
      IsXNotEqualTo0Terminal = AddOutput("x != 0?", PFTypes.Boolean);
    }

    public Terminal XTerminal { get; }
    public Terminal IsXNotEqualTo0Terminal { get; }

    public static IsNotEqualTo0Primitive Create(Diagram diagram) => new IsNotEqualTo0Primitive(diagram);
  }

  /// <summary>Gives t when s is true, else f.</summary>
  public class SelectPrimitive : Node
  {
    private SelectPrimitive(Diagram diagram) : base(diagram)
    {
      STerminal = AddInput("s", PFTypes.Boolean);
      TTerminal = AddInput("t");
      FTerminal = AddInput("f");
      SelectTrueOrFalseTerminal = AddOutput("s ? t : f");
    }

    public Terminal STerminal { get; }
    public Terminal TTerminal { get; }
    public Terminal FTerminal { get; }
    public Terminal SelectTrueOrFalseTerminal { get; }

    public static SelectPrimitive Create(Diagram diagram) => new SelectPrimitive(diagram);
  }

  /// <summary>Tells whether a string or path is empty.</summary>
  public class IsEmptyStringOrPathPrimitive : Node
  {
    private IsEmptyStringOrPathPrimitive(Diagram diagram) : base(diagram)
    {
      StringOrPathTerminal = AddInput("string/path");
      IsEmptyTerminal = AddOutput("empty?", PFTypes.Boolean);
    }

    public Terminal StringOrPathTerminal { get; }
    public Terminal IsEmptyTerminal { get; }

    public static IsEmptyStringOrPathPrimitive Create(Diagram diagram) => new IsEmptyStringOrPathPrimitive(diagram);
  }

  /// <summary>Makes a string of an array of UInt8, a byte a character.</summary>
  public class ByteArrayToStringPrimitive : Node
  {
    private ByteArrayToStringPrimitive(Diagram diagram) : base(diagram)
    {
      UnsignedByteArrayTerminal = AddInput("unsigned byte array");
      StringTerminal = AddOutput("string", PFTypes.String);
    }

    public Terminal UnsignedByteArrayTerminal { get; }
    public Terminal StringTerminal { get; }

    public static ByteArrayToStringPrimitive Create(Diagram diagram) => new ByteArrayToStringPrimitive(diagram);
  }
}
