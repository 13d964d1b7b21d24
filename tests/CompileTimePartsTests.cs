/*
 * Checks the plug-in's compile-time parts, as MEF finds them in its assembly, against a diagram
 * that holds the example's property call. The reference-terminal preamble tests wire a refnum
 * constant into one input of that call, then walk the rewritten chain backward from that input.
 * The property preamble and postamble tests build the name-keyed dictionaries the host would pass,
 * call Decompose, and follow the replaced entries back through the new nodes. Tests that expect no
 * rewrite compare the node count and the dictionary entries from before and after the call.
 */
namespace NationalInstruments.UsrpHost.Tests
{
  using System.Collections.Generic;
  using System.ComponentModel.Composition.Hosting;
  using System.Linq;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Dfir.Transforms;
  using NationalInstruments.UsrpHost.Example;
  using NationalInstruments.UsrpHost.Refnum.Dfir;
  using NationalInstruments.VI.Dfir;
  using Xunit;

  /// <summary>
  /// The compile-time parts, as MEF exports them, rewriting the graph of the example's property call.
  /// </summary>
  public class CompileTimePartsTests
  {
    /// <summary>
    /// The refnum type the preamble accepts. A type with the same class name in another namespace
    /// is refused.
    /// </summary>
    private static readonly NIType UdrClass = NIType.CreateUdrClassType("niUSRP.udr", "niUSRPClass");

    /// <summary>
    /// The catalog holds only the plug-in assembly, so each GetExportedValue call below finds that
    /// assembly's single export of the interface. MEF throws if it finds none or several.
    /// </summary>
    private readonly CompositionContainer _container = new CompositionContainer(new AssemblyCatalog(typeof(UsrpPropertyNodePreamble).Assembly));

    private readonly Diagram _diagram = new Diagram();

    private readonly MethodCall _methodCall;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a diagram that holds
    /// only the sample call and the nodes that test adds.
    /// </summary>
    public CompileTimePartsTests()
    {
      _methodCall = Program.CreateSamplePropertyCall(_diagram);
    }

    [Fact]
    public void ReferenceTerminalPreambleFeedsTheSessionThroughRefnumToSessionAndToU32()
    {
      var preamble = _container.GetExportedValue<IReferenceTerminalPreamble>();
      var session = Input("UDR_Session in");
      var refnum = Constant.Create(_diagram, "usrp", UdrClass).OutputTerminal;
      // The preamble works on whatever feeds the terminal, so the refnum must be wired in before
      // the preamble runs.
      WiringHelpers.WireTogether(refnum, session);

      Assert.True(preamble.ShouldExecute(UdrClass));
      preamble.ExecutePreamble(session, Input("#ei"));

      // The asserts walk the new chain from the session input back to the refnum. The expected
      // order is refnum, then RefnumToSession, then ToUnsigned32BitInteger, then the session
      // input.
      var toUnsigned = Assert.IsType<ToUnsigned32BitIntegerPrimitive>(session.ConnectedTerminal.ParentNode);
      Assert.Same(toUnsigned.UnsignedThirtyTwoBitIntegerTerminal, session.ConnectedTerminal);
      var refnumToSession = Assert.IsType<RefnumToSessionPrimitive>(toUnsigned.NumberTerminal.ConnectedTerminal.ParentNode);
      Assert.Same(refnumToSession.SessionTerminal, toUnsigned.NumberTerminal.ConnectedTerminal);
      Assert.Same(refnum, refnumToSession.RefnumTerminal.ConnectedTerminal);
    }

    [Fact]
    public void ReferenceTerminalPreambleTakesOnlyUsrpRefnumsAndRewritesOnlyIntegerTerminals()
    {
      var preamble = _container.GetExportedValue<IReferenceTerminalPreamble>();
      Assert.False(preamble.ShouldExecute(NIType.CreateUdrClassType("other.udr", "niUSRPClass")));
      // Only a UDR class type in the accepted namespace is taken. A plain UInt32 is refused.
      Assert.False(preamble.ShouldExecute(PFTypes.UInt32));

      var value = Input("UDR_PropertyValue in");
      var refnum = Constant.Create(_diagram, "usrp", UdrClass).OutputTerminal;
      WiringHelpers.WireTogether(refnum, value);
      // The count is taken after the refnum constant is added, so any node the preamble creates
      // would change it.
      var nodeCount = _diagram.Nodes.Count;
      // The value input takes a string, as the property preamble test shows. The preamble leaves
      // its wiring alone even though a matching refnum feeds it.
      preamble.ExecutePreamble(value, Input("#ei"));
      Assert.Same(refnum, value.ConnectedTerminal);
      Assert.Equal(nodeCount, _diagram.Nodes.Count);
    }

    [Fact]
    public void PropertyNodePreambleAsksTheMethodForTheLengthAndPassesABufferOfIt()
    {
      var inputs = Inputs();
      // This is a copy, because Decompose replaces entries in the dictionary and the original
      // sources are needed to check the new call's wiring.
      var sources = new Dictionary<string, Terminal>(inputs);
      _container.GetExportedValue<IUdrPropertyNodePreamble>().Decompose(UdrClass, new IUdrProperty[0], _methodCall.MethodType, _methodCall.MethodName, inputs);

      // The added call is the last MethodCall in the diagram's nodes. The NotSame check keeps the
      // test from passing on the sample call itself.
      var lengthCall = _diagram.Nodes.OfType<MethodCall>().Last();
      Assert.NotSame(_methodCall, lengthCall);
      Assert.Same(_methodCall.MethodType, lengthCall.MethodType);
      Assert.All(lengthCall.InputTerminals, input => Assert.Same(sources[input.Name], input.ConnectedTerminal));
      // The length call takes the original error input, and its error output becomes the real
      // call's error input. So the two calls run in order, and an error in the first reaches the
      // second. Its return value feeds both Argument_Length and the array size. For example, a
      // length of 8 gives an 8-element UInt8 buffer, which ByteArrayToString turns into the value
      // input.
      Assert.Same(lengthCall.OutputTerminals.Single(output => output.Name == "#eo"), inputs["#ei"]);
      var length = lengthCall.OutputTerminals.Single(output => output.Name == "return");
      Assert.Same(length, inputs["Argument_Length"]);
      var byteArrayToString = Assert.IsType<ByteArrayToStringPrimitive>(inputs["UDR_PropertyValue in"].ParentNode);
      var array = Assert.IsType<InitializeArrayNode>(byteArrayToString.UnsignedByteArrayTerminal.ConnectedTerminal.ParentNode);
      Assert.Same(length, array.GetDimensionTerminal(0).ConnectedTerminal);
      Assert.Same(PFTypes.UInt8, array.ElementTerminal.ConnectedTerminal.DataType);
    }

    [Fact]
    public void PropertyNodePreambleLeavesTheInputsWithoutALengthOrAStringValue()
    {
      var preamble = _container.GetExportedValue<IUdrPropertyNodePreamble>();
      // There are two cases: one has no Argument_Length entry, and the other feeds the value entry
      // from the integer length source instead of a string.
      var withoutLength = Inputs();
      withoutLength.Remove("Argument_Length");
      var withNumberValue = Inputs();
      withNumberValue["UDR_PropertyValue in"] = withNumberValue["Argument_Length"];
      // The count is taken after both Inputs calls, since each of them adds one constant node per
      // input.
      var nodeCount = _diagram.Nodes.Count;
      foreach (var inputs in new[] { withoutLength, withNumberValue })
      {
        var before = new Dictionary<string, Terminal>(inputs);
        preamble.Decompose(UdrClass, new IUdrProperty[0], _methodCall.MethodType, _methodCall.MethodName, inputs);
        // This compares the entries, so any source that Decompose replaced fails the test.
        Assert.Equal(before, inputs);
      }

      Assert.Equal(nodeCount, _diagram.Nodes.Count);
    }

    [Fact]
    public void PropertyNodePostambleAddsTheDriversErrorTextToANonzeroError()
    {
      var outputs = Outputs();
      // The terminal is kept because Decompose replaces this entry with the case structure's
      // output tunnel.
      var returnedError = outputs["MethodReturnedError"].MethodTerminal;
      _container.GetExportedValue<IUdrPropertyNodePostamble>().Decompose(UdrClass, new IUdrProperty[0], _methodCall.MethodType, _methodCall.MethodName, outputs);

      var unbundle = _diagram.Nodes.OfType<PropertyNode>().Single();
      Assert.Same(returnedError, unbundle.InstanceInTerminal.ConnectedTerminal);
      var caseStructure = _diagram.Nodes.OfType<CaseStructure>().Single();
      // The error cluster's code item, at index 1, picks the case through a not-equal-to-zero
      // test. A zero code takes the false case, which passes the cluster through unchanged.
      var isNotZero = Assert.IsType<IsNotEqualTo0Primitive>(caseStructure.Selector.GetOuterTerminal(0).ConnectedTerminal.ParentNode);
      Assert.Same(unbundle.PropertyItems[1].Terminal, isNotZero.XTerminal.ConnectedTerminal);
      Assert.Equal("code", unbundle.PropertyItems[1].Terminal.Name);
      var trueCase = caseStructure.Selector.Ranges.Single(range => true.Equals(range.Range.Value)).DiagramIndex;
      var falseCase = caseStructure.Selector.Ranges.Single(range => false.Equals(range.Range.Value)).DiagramIndex;
      // The unbundle passes the cluster on through its instance output into the case structure's
      // input tunnel.
      var tunnelIn = _diagram.Nodes.OfType<Tunnel>().Single(tunnel => tunnel.GetOuterTerminal().ConnectedTerminal == unbundle.InstanceOutTerminal);
      var tunnelOut = Assert.IsType<Tunnel>(outputs["MethodReturnedError"].MethodTerminal.ParentNode);
      Assert.Same(tunnelOut.GetOuterTerminal(), outputs["MethodReturnedError"].MethodTerminal);
      Assert.Same(tunnelIn.GetInnerTerminal(falseCase), tunnelOut.GetInnerTerminal(falseCase).ConnectedTerminal);

      var nodes = caseStructure.Diagrams[trueCase].Nodes;
      var getError = nodes.OfType<MethodCall>().Single();
      Assert.Equal("niusrp2.*:niUSRP_GetError", getError.MethodName.ToString());
      Assert.Same(outputs["UDR_Session"].MethodTerminal, getError.InputTerminals.Single(input => input.Name == "sessionHandle").ConnectedTerminal);
      // The size and the blank buffer both hold 512, so the buffer the driver gets is as long as
      // the size it is told.
      Assert.Equal(512, ((Constant)getError.InputTerminals.Single(input => input.Name == "errorDescriptionBufferSize").ConnectedTerminal.ParentNode).Value);
      Assert.Equal(new string(' ', 512), ((Constant)getError.InputTerminals.Single(input => input.Name == "errorDescriptionBuffer in").ConnectedTerminal.ParentNode).Value);
      var bundle = nodes.OfType<PropertyNode>().Single();
      Assert.Same(tunnelIn.GetInnerTerminal(trueCase), bundle.InstanceInTerminal.ConnectedTerminal);
      Assert.Same(bundle.InstanceOutTerminal, tunnelOut.GetInnerTerminal(trueCase).ConnectedTerminal);
      Assert.Equal("source", bundle.PropertyItems[0].Terminal.Name);
      // Select chooses the new source. An empty description keeps the old source. Otherwise the
      // old source, a newline and the description are joined, so source "X" with description "bad"
      // becomes "X\nbad".
      var select = Assert.IsType<SelectPrimitive>(bundle.PropertyItems[0].Terminal.ConnectedTerminal.ParentNode);
      var description = getError.OutputTerminals.Single(output => output.Name == "errorDescriptionBuffer out");
      Assert.Same(description, Assert.IsType<IsEmptyStringOrPathPrimitive>(select.STerminal.ConnectedTerminal.ParentNode).StringOrPathTerminal.ConnectedTerminal);
      var source = unbundle.PropertyItems[0].Terminal;
      Assert.Same(source, select.TTerminal.ConnectedTerminal);
      var concatenate = Assert.IsType<ConcatenateNode>(select.FTerminal.ConnectedTerminal.ParentNode);
      Assert.Same(source, concatenate.GetInputTerminal(0).ConnectedTerminal);
      Assert.Equal("\n", ((Constant)concatenate.GetInputTerminal(1).ConnectedTerminal.ParentNode).Value);
      Assert.Same(description, concatenate.GetInputTerminal(2).ConnectedTerminal);
    }

    [Fact]
    public void PropertyNodePostambleLeavesTheOutputsWithoutTheMethodNodeError()
    {
      var outputs = Outputs();
      // Without the MethodNodeError entry, the postamble adds no node and leaves
      // MethodReturnedError as it was.
      outputs.Remove("MethodNodeError");
      var returnedError = outputs["MethodReturnedError"].MethodTerminal;
      var nodeCount = _diagram.Nodes.Count;
      _container.GetExportedValue<IUdrPropertyNodePostamble>().Decompose(UdrClass, new IUdrProperty[0], _methodCall.MethodType, _methodCall.MethodName, outputs);
      Assert.Same(returnedError, outputs["MethodReturnedError"].MethodTerminal);
      Assert.Equal(nodeCount, _diagram.Nodes.Count);
    }

    /// <summary>
    /// Single throws if the call has no input with that name, or more than one.
    /// </summary>
    private Terminal Input(string name) => _methodCall.InputTerminals.Single(input => input.Name == name);

    /// <summary>
    /// Gives each input of the property call a source, keyed by the input's name, as the host hands them to the preamble.
    /// </summary>
    private Dictionary<string, Terminal> Inputs() => _methodCall.InputTerminals.ToDictionary(input => input.Name, input => Constant.CreateConstantWithDefaultValue(_diagram, input.DataType).OutputTerminal);

    /// <summary>
    /// Names the property call's outputs as the host hands them to the postamble.
    /// </summary>
    private Dictionary<string, MethodOutputTerminalInfo> Outputs()
    {
      // MethodNodeError maps to the call's #eo output, and every other name maps to its "name out"
      // output, so UDR_Session reads "UDR_Session out".
      return new[] { "MethodReturnedError", "UDR_Session", "MethodNodeError" }.ToDictionary(
        name => name,
        name => new MethodOutputTerminalInfo { MethodTerminal = _methodCall.OutputTerminals.Single(output => output.Name == (name == "MethodNodeError" ? "#eo" : name + " out")) });
    }
  }
}
