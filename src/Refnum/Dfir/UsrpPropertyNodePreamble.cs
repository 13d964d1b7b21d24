namespace NationalInstruments.UsrpHost.Refnum.Dfir
{
  using NationalInstruments.Core;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Linking;
  using NationalInstruments.UsrpHost.Common;
  using NationalInstruments.VI.Dfir;
  using System;
  using System.Runtime.InteropServices;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;

  /// <summary>
  /// Enables the properties based methods to receive a string with previously defined length.
  /// </summary>
  [Export(typeof(IUdrPropertyNodePreamble))]
  [PartMetadata("ExportIdentifier", "ProductLevel:Base")]
  // We'll apply it to our class - we only need to provide info for the niUSRP class specifically -
  // not for any of the other classes in the NI-USRP UDR.
  [UdrPropertyNodePreambleNamespace(UsrpRefnumConstants.UdrNamespace)]
  public class UsrpPropertyNodePreamble : IUdrPropertyNodePreamble
  {
    /// <summary>
    /// Processes the method inputs before compilation.
    /// </summary>
    /// <param name="udrClass">This is the NI Type of the UDR that the property beinng compiled belongs to.</param>
    /// <param name="properties">This points to the syntax tree data for the property being compiled.</param>
    /// <param name="methodType">This is the NI Type of the method to which the property is mapped.</param>
    /// <param name="methodName">This is the name of the method to which the property is mapped.</param>
    /// <param name="methodInputTerminals">This is a collection of the target method's unwired input terminals, keyed by names of the parameters.</param>
    /// <remarks>
    /// This handles interpretation of the input. It requires two one on the inputs must be a string and the other must be an integer, with the string desired len as the second parameter.
    /// It populates the string into a buffer of the described size and gives to the function it receives it from.
    /// </remarks>
    public void Decompose(NIType udrClass, IEnumerable<IUdrProperty> properties, NIType methodType, ExtendedQualifiedName methodName, Dictionary<string, Terminal> methodInputTerminals)
    {
      // Performs the parsing if it finds inside the method pointers the property value in and argument length
      // At this point they've been renamed not to suffer from LabVIEW name mangling
      // And they need to be a String-Int combo.
      if (methodInputTerminals.ContainsKey("UDR_PropertyValue in") &&
      methodInputTerminals.ContainsKey("Argument_Length") &&
      methodInputTerminals["UDR_PropertyValue in"].DataType == PFTypes.String)
      {
        // Gets the diagram where the UDR property is being used.
        Diagram diagram = methodInputTerminals["Argument_Length"].ParentDiagram;

        // Create a node to give the length for the golden-copy of the array
        MethodCall lengthMethodCall = MethodCall.CreateWithErrorTerminals(diagram, methodType, methodName);
        // Terminals have to exist before they can be enumerated and wired.
        lengthMethodCall.UpdateTerminals();

        // Every input of the length call must have a matching key in methodInputTerminals;
        // otherwise the indexer throws KeyNotFoundException.
        lengthMethodCall.InputTerminals.ForEach(terminal =>
        {
          // This way, we create the empty wire for the missing terminals in the method call.
          WiringHelpers.WireTogether(methodInputTerminals[terminal.Name], terminal);
        });
        // The second call is chained after the length call. Its error input comes from this call's
        // error output, and its length comes from this call's return value.
        lengthMethodCall.OutputTerminals.ForEach(terminal =>
        {
          switch (terminal.Name)
          {
            // In this case the Output is the error terminal so it should be placed as the former input error terminal
            case "#eo":
              // Replacing the entry by reference rewires the downstream method's error input.
              methodInputTerminals["#ei"] = terminal;
              break;

            // In this case the Output is the return terminal so it should be placed as the former Argument Length terminal
            case "return":
              // The return value of the first call becomes the buffer length for the real call.
              methodInputTerminals["Argument_Length"] = terminal;
              break;
          }
        });

        // Creates a node that will strip the incoming variable name to a buffer with the desired size.
        methodInputTerminals["UDR_PropertyValue in"] = CreateStringWithSpecificLength(methodInputTerminals["Argument_Length"], diagram);
      }
    }

    /// <summary>
    /// Creates a string that has @length size so that it can be used as a buffer without needing to materialize it to a <see cref="Terminal"/>.
    /// </summary>
    /// <param name="length">The desired length this generated string needs to have.</param>
    /// <param name="diagram">The diagram where the string will be created.</param>
    /// <returns>The string of defined length.</returns>
    private Terminal CreateStringWithSpecificLength(Terminal length, Diagram diagram)
    {
      // Creates the array of uint8 with length as its single dimension, which allows the creation of a decently sized string
      var stringDimensionAllocator = InitializeArrayNode.Create(diagram, 1);
      // A one-dimensional array sized by the runtime length, for example 256, becomes a 256-byte
      // string.
      WiringHelpers.WireTogether(length, stringDimensionAllocator.GetDimensionTerminal(0));
      // Each element is the UInt8 default value.
      WiringHelpers.WireTogether(Constant.CreateConstantWithDefaultValue(diagram, PFTypes.UInt8).OutputTerminal, stringDimensionAllocator.ElementTerminal);
      // Converts the array of bytes to string for oneshot usage.
      var byteArrayToStringPrimitive = ByteArrayToStringPrimitive.Create(diagram);
      WiringHelpers.WireTogether(stringDimensionAllocator.ArrayOutTerminal, byteArrayToStringPrimitive.UnsignedByteArrayTerminal);
      return byteArrayToStringPrimitive.StringTerminal;
    }
  }
}
