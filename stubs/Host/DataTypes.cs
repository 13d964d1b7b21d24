// Stand-in for the host program's data types and its builder of native method types.
namespace NationalInstruments.DataTypes
{
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using NationalInstruments.Linking;

  /// <summary>A data type: a PFTypes value, a pointer, a UDR class or a native method.</summary>
  public class NIType
  {
    private readonly bool _isInteger;
    private List<NIParameter> _parameters;
    private string _udrNamespace;
    private ExtendedQualifiedName _qualifiedName;

    internal NIType(string name, bool isInteger = false, object defaultValue = null)
    {
      Name = name;
      _isInteger = isInteger;
      DefaultValue = defaultValue;
    }

    public string Name { get; }
    public object DefaultValue { get; }
    public NIType PointeeType { get; private set; }
    public NIType ReturnType { get; private set; }

    /// <summary>Makes the type of a UDR class from its namespace and class name.</summary>
    public static NIType CreateUdrClassType(string udrNamespace, string className) => new NIType(udrNamespace + ":" + className) { _udrNamespace = udrNamespace };

    public bool IsInteger() => _isInteger;

    public bool IsOfUdrNamespace(string udrNamespace) => _udrNamespace == udrNamespace;

    public NIType MakePointer() => new NIType(Name + "*") { PointeeType = this };

    public IEnumerable<NIParameter> GetParameters() => _parameters;

    public ExtendedQualifiedName GetExtendedQualifiedName() => _qualifiedName;

    public override string ToString() => Name;

    internal static NIType CreateMethodType(ExtendedQualifiedName name, CallingConvention callingConvention, NIType returnType, List<NIParameter> parameters)
    {
      return new NIType(name + " (" + callingConvention + ")") { _qualifiedName = name, ReturnType = returnType, _parameters = parameters };
    }
  }

  /// <summary>A method type's parameter; its terminals carry DataType, and an in/out one has an input and an output.</summary>
  public record NIParameter(string Name, NIType DataType, bool IsInOut);

  /// <summary>The built-in types, each a single instance.</summary>
  public static class PFTypes
  {
    public static readonly NIType Boolean = new NIType("Boolean", false, false);
    public static readonly NIType String = new NIType("String", false, string.Empty);
    public static readonly NIType Int32 = new NIType("Int32", true, 0);
    public static readonly NIType UInt32 = new NIType("UInt32", true, 0u);
    public static readonly NIType UInt8 = new NIType("UInt8", true, (byte)0);

    /// <summary>The error cluster, with fields status, code and source.</summary>
    public static readonly NIType Error = new NIType("Error");
  }

  /// <summary>Whether a property node reads or writes a field.</summary>
  public enum NIFieldAccessPolicies
  {
    Read,
    Write,
  }

  /// <summary>Native parameter kinds that have no NIType of their own.</summary>
  public enum NativeMethodParameterType
  {
    /// <summary>A C string buffer, passed in and out; its terminals carry String.</summary>
    CString,
  }

  /// <summary>Builds the type of a function in a native library.</summary>
  public class NativeMethodTypeBuilder
  {
    private readonly ExtendedQualifiedName _name;
    private readonly CallingConvention _callingConvention;
    private readonly List<NIParameter> _parameters = new List<NIParameter>();

    public NativeMethodTypeBuilder(string libraryName, string entryPoint, CallingConvention callingConvention)
    {
      _name = new ExtendedQualifiedName(libraryName, entryPoint);
      _callingConvention = callingConvention;
    }

    public NIType ReturnType { get; set; }

    /// <summary>Adds a parameter: a pointer is passed in and out as what it points to; any other type by value.</summary>
    public void AddParameter(NIType type, string name) => _parameters.Add(new NIParameter(name, type.PointeeType ?? type, type.PointeeType != null));

    public void AddParameter(NativeMethodParameterType type, string name) => _parameters.Add(new NIParameter(name, PFTypes.String, true));

    public NIType CreateNativeMethodType() => NIType.CreateMethodType(_name, _callingConvention, ReturnType, _parameters);
  }
}
