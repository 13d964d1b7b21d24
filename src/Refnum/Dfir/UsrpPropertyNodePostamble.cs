namespace NationalInstruments.UsrpHost.Refnum.Dfir
{
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Linking;
  using NationalInstruments.UsrpHost.Common;
  using NationalInstruments.VI.Dfir;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Enriches the errors returned by the properties based methods with the driver's error description.
  /// </summary>
  [Export(typeof(IUdrPropertyNodePostamble))]
  [PartMetadata("ExportIdentifier", "ProductLevel:Base")]
  // We'll apply it to our class - we only need to provide info for the niUSRP class specifically -
  // not for any of the other classes in the NI-USRP UDR.
  [UdrPropertyNodePreambleNamespace(UsrpRefnumConstants.UdrNamespace)]
  public class UsrpPropertyNodePostamble : IUdrPropertyNodePostamble
  {
    /// <summary>
    /// Processes error coming from the method.
    /// </summary>
    /// <param name="udrClass">This is the NI Type of the UDR that the property being compiled belongs to.</param>
    /// <param name="properties">This points to the syntax tree data for the property being compiled.</param>
    /// <param name="methodType">This is the NI Type of the method to which the property is mapped.</param>
    /// <param name="methodName">This is the name of the method to which the property is mapped.</param>
    /// <param name="methodOutputTerminals">This is a collection of the target method's unwired output terminals, keyed by names of the parameters.</param>
    /// <remarks>
    /// This handles the interpretation of the errors avoiding the explosion of 
    /// error cluster unbundles per method call.
    /// It populates the UDR Session with better error description and proper source
    /// while ensuring the property gets it right.
    /// In here we can do anything to the output before it leaves the diagram.
    /// </remarks>
    public void Decompose(NIType udrClass, IEnumerable<IUdrProperty> properties, NIType methodType, ExtendedQualifiedName methodName, Dictionary<string, MethodOutputTerminalInfo> methodOutputTerminals)
    {
#pragma warning disable S2583
      // Checks for the elements existing in the diagram, that is detects if it is capable of handling an error.
      if (!methodOutputTerminals.ContainsKey("MethodReturnedError") ||
      !methodOutputTerminals.ContainsKey("UDR_Session") ||
      !methodOutputTerminals.ContainsKey("MethodNodeError"))
      {
        // All three terminals must exist. Otherwise the output is left as it is, with no error
        // enrichment.
        return;
      }
#pragma warning restore S2583
      var diagram = methodOutputTerminals["UDR_Session"].MethodTerminal.ParentDiagram;

      // This creates an unbundle by name so that the message can be unaffected by changes made in the cluster definition.
      PropertyNode errorUnbundlePropertyNode = PropertyNode.Create(diagram, PFTypes.Error, false);
      // The error type is fixed explicitly, so the node does not infer it from the wire.
      errorUnbundlePropertyNode.PullInstanceTypeFromConnectedTerminal = false;
      errorUnbundlePropertyNode.AddPropertyItem(NIFieldAccessPolicies.Read, PFTypes.String, "source");
      errorUnbundlePropertyNode.AddPropertyItem(NIFieldAccessPolicies.Read, PFTypes.Int32, "code");
      WiringHelpers.WireTogether(methodOutputTerminals["MethodReturnedError"].MethodTerminal, errorUnbundlePropertyNode.InstanceInTerminal);

      // Creates a case Node where only if the error is triggered, that is not 0, will happen
      // And creates a tunnel for the error to pass into it.
      // Then check if it handled an error
      CaseStructure caseStructure = CompilationUtility.CreateBooleanCaseStructure(diagram, out Diagram trueDiagram, out Diagram falseDiagram);
      // The driver's error text is looked up only when the code is nonzero. When the code is zero,
      // the false case passes the error through unchanged.
      IsNotEqualTo0Primitive isNotEqualThanZero = IsNotEqualTo0Primitive.Create(diagram);
      WiringHelpers.WireTogether(errorUnbundlePropertyNode.PropertyItems[1].Terminal, isNotEqualThanZero.XTerminal);
      WiringHelpers.WireTogether(isNotEqualThanZero.IsXNotEqualTo0Terminal, caseStructure.Selector.GetOuterTerminal(0));
      Tunnel errorTunnelInput = caseStructure.CreateTunnel(NationalInstruments.Dfir.Direction.Input, NationalInstruments.Dfir.TunnelMode.LastValue, PFTypes.Error, PFTypes.Error);
      Tunnel errorTunnelOutput = caseStructure.CreateTunnel(NationalInstruments.Dfir.Direction.Output, NationalInstruments.Dfir.TunnelMode.LastValue, PFTypes.Error, PFTypes.Error);
      WiringHelpers.WireTogether(errorUnbundlePropertyNode.InstanceOutTerminal, errorTunnelInput.GetOuterTerminal());
      WiringHelpers.WireTogether(errorTunnelInput.GetInnerTerminal(falseDiagram.Index), errorTunnelOutput.GetInnerTerminal(falseDiagram.Index));

      // Index of all the parameters in this call. The parameters are the first four terminals of the method.
      // Because they're defined on the native function, with this exact order.
      const int SessionIndexParameter = 0;
      // These indexes must follow the order of the AddParameter calls below.
      const int ErrorCodeParameter = 1;
      const int ErrorDescriptionBufferSizeParameter = 2;
      const int ErrorDescriptionBufferParameter = 3;

      // This makes the getError call. Making the error interpretation more malleable according to what comes from GetError
      NativeMethodTypeBuilder nativeMethodTypeBuilder = new NativeMethodTypeBuilder(UsrpHostConstants.UsrpPlatformAgnosticLibraryName, "niUSRP_GetError", CallingConvention.StdCall)
      {
        ReturnType = PFTypes.Int32
      };
      // The U32 matches the session handle produced by the reference-terminal preamble.
      nativeMethodTypeBuilder.AddParameter(PFTypes.UInt32, "sessionHandle");
      nativeMethodTypeBuilder.AddParameter(PFTypes.Int32.MakePointer(), "errorCode");
      nativeMethodTypeBuilder.AddParameter(PFTypes.Int32, "errorDescriptionBufferSize");
      nativeMethodTypeBuilder.AddParameter(NativeMethodParameterType.CString, "errorDescriptionBuffer");

      NIType getErrorNIType = nativeMethodTypeBuilder.CreateNativeMethodType();
      MethodCall getErrorMethodCall = MethodCall.CreateWithErrorTerminals(trueDiagram, getErrorNIType, getErrorNIType.GetExtendedQualifiedName());
      getErrorMethodCall.UpdateTerminals();

      // Gets the automatically created terminal infos for the method and connects them
      TerminalInfo functionSessionTerminalInfo = getErrorMethodCall.GetTerminalInfo(getErrorNIType.GetParameters().ElementAt(SessionIndexParameter));
      TerminalInfo errorCodeTerminalInfo = getErrorMethodCall.GetTerminalInfo(getErrorNIType.GetParameters().ElementAt(ErrorCodeParameter));
      TerminalInfo errorDescriptionBufferSizeTerminalInfo = getErrorMethodCall.GetTerminalInfo(getErrorNIType.GetParameters().ElementAt(ErrorDescriptionBufferSizeParameter));
      TerminalInfo errorDescriptionBufferTerminalInfo = getErrorMethodCall.GetTerminalInfo(getErrorNIType.GetParameters().ElementAt(ErrorDescriptionBufferParameter));

      // Wires the UDR session
      WiringHelpers.WireTogether(methodOutputTerminals["UDR_Session"].MethodTerminal, functionSessionTerminalInfo.Input);

      // Pass a "place-holder" to the parameters, which cannot be NULL
      Constant errorCodeZeroConstant = Constant.Create(trueDiagram, 0, PFTypes.Int32);
      // The buffer is 512 characters, and its length is passed as the size, so the two values
      // cannot disagree.
      var errorDescriptionBufferString = new string(' ', 512);
      Constant errorDescriptionBufferSizeConstant = Constant.Create(trueDiagram, errorDescriptionBufferString.Length, PFTypes.Int32);
      Constant errorDescriptionBufferConstant = Constant.Create(trueDiagram, errorDescriptionBufferString, PFTypes.String);
      WiringHelpers.WireTogether(errorCodeZeroConstant.OutputTerminal, errorCodeTerminalInfo.Input);
      WiringHelpers.WireTogether(errorDescriptionBufferSizeConstant.OutputTerminal, errorDescriptionBufferSizeTerminalInfo.Input);
      WiringHelpers.WireTogether(errorDescriptionBufferConstant.OutputTerminal, errorDescriptionBufferTerminalInfo.Input);

      // Concatenates the error sources and messaging
      var concatenate = NationalInstruments.Dfir.ConcatenateNode.Create(trueDiagram, 3);
      // The resulting source is the original source, then a newline, then the driver description.
      WiringHelpers.WireTogether(errorUnbundlePropertyNode.PropertyItems[0].Terminal, concatenate.GetInputTerminal(0));
      WiringHelpers.WireTogether(Constant.Create(trueDiagram, "\n", PFTypes.String).OutputTerminal, concatenate.GetInputTerminal(1));
      WiringHelpers.WireTogether(errorDescriptionBufferTerminalInfo.Output, concatenate.GetInputTerminal(2));

      // Selects between the additionally created error message and the previous one in case we don't receive anything from GetError
      var sourceSelector = SelectPrimitive.Create(trueDiagram);
      var emptyDescriptionChecker = IsEmptyStringOrPathPrimitive.Create(trueDiagram);

      // Wires them through the truth table
      WiringHelpers.WireTogether(errorDescriptionBufferTerminalInfo.Output, emptyDescriptionChecker.StringOrPathTerminal);
      // If the driver returns empty text, the original source is kept, so an error never ends up
      // with only a newline appended.
      WiringHelpers.WireTogether(emptyDescriptionChecker.IsEmptyTerminal, sourceSelector.STerminal);
      WiringHelpers.WireTogether(errorUnbundlePropertyNode.PropertyItems[0].Terminal, sourceSelector.TTerminal);
      WiringHelpers.WireTogether(concatenate.StringOutTerminal, sourceSelector.FTerminal);

      // Rebuilds the cluster with proper text caught from the UDR Driver, or default LabVIEW caught data
      PropertyNode errorBundlePropertyNode = PropertyNode.Create(trueDiagram, PFTypes.Error, false);
      errorBundlePropertyNode.PullInstanceTypeFromConnectedTerminal = false;
      errorBundlePropertyNode.AddPropertyItem(NIFieldAccessPolicies.Write, PFTypes.String, "source");
      // Only the source field is written; the code and status are carried over from the incoming
      // error.
      WiringHelpers.WireTogether(errorTunnelInput.GetInnerTerminal(trueDiagram.Index), errorBundlePropertyNode.InstanceInTerminal);
      WiringHelpers.WireTogether(sourceSelector.SelectTrueOrFalseTerminal, errorBundlePropertyNode.PropertyItems[0].Terminal);
      WiringHelpers.WireTogether(errorBundlePropertyNode.InstanceOutTerminal, errorTunnelOutput.GetInnerTerminal(trueDiagram.Index));

      // Routes the method's returned error through the output of the case structure.
      methodOutputTerminals["MethodReturnedError"].MethodTerminal = errorTunnelOutput.GetOuterTerminal();
    }
  }
}
