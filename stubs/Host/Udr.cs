// Stand-in for the host program's interfaces for compiling the properties of a UDR class.
namespace NationalInstruments.VI.Dfir
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Linking;

  /// <summary>The syntax tree data of a property being compiled.</summary>
  public interface IUdrProperty
  {
  }

  /// <summary>
  /// Rewrites what feeds a property method's inputs. The dictionary holds, per input terminal name,
  /// the output that the host will wire into that input once the part returns.
  /// </summary>
  public interface IUdrPropertyNodePreamble
  {
    void Decompose(NIType udrClass, IEnumerable<IUdrProperty> properties, NIType methodType, ExtendedQualifiedName methodName, Dictionary<string, Terminal> methodInputTerminals);
  }

  /// <summary>
  /// Rewrites what a property method's outputs give. The dictionary holds, per parameter name, the
  /// output that the host will wire onward once the part returns.
  /// </summary>
  public interface IUdrPropertyNodePostamble
  {
    void Decompose(NIType udrClass, IEnumerable<IUdrProperty> properties, NIType methodType, ExtendedQualifiedName methodName, Dictionary<string, MethodOutputTerminalInfo> methodOutputTerminals);
  }

  /// <summary>An output of a property method that the host wires onward.</summary>
  public class MethodOutputTerminalInfo
  {
    public Terminal MethodTerminal { get; set; }
  }

  /// <summary>Export metadata: the UDR namespace whose properties a preamble or postamble compiles.</summary>
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class UdrPropertyNodePreambleNamespaceAttribute : Attribute
  {
    public UdrPropertyNodePreambleNamespaceAttribute(string udrNamespace)
    {
      UdrNamespace = udrNamespace;
    }

    public string UdrNamespace { get; }
  }
}
