/*
 * Loads UsrpHost.dll into a MEF container and drives its exports the way a host would. It prints
 * each exported part with its metadata, compiles a sample native property call through the
 * exported compile-time parts, and lists devices from the name-control provider. Compiling builds
 * a diagram where constants feed a MethodCall, and the reference-terminal preambles then rework
 * the session input. Property-node preambles then edit a map from input names to sources, which is
 * wired back into the call, and postambles edit a map of outputs. A node count passed by ref to
 * PrintAdded marks which nodes each stage appended.
 */
namespace NationalInstruments.UsrpHost.Example
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition.Hosting;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using NationalInstruments.Core;
  using NationalInstruments.DataTypes;
  using NationalInstruments.Dfir;
  using NationalInstruments.Dfir.Transforms;
  using NationalInstruments.ExecutionFramework;
  using NationalInstruments.SourceModel.Envoys;
  using NationalInstruments.VI.Dfir;

  /// <summary>
  /// The start: does the host's part. It loads the plug-in through MEF, prints what it exports,
  /// compiles a sample property method through the compile-time parts, and lists the driver's devices.
  /// </summary>
  public static class Program
  {
    public static void Main()
    {
      // The plug-in must sit beside the executable, because the path is built from
      // AppContext.BaseDirectory.
      var catalog = new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, "UsrpHost.dll"));
      // Every export, including the provider used for the device list, is used inside this block,
      // before the container is disposed.
      using (var container = new CompositionContainer(catalog))
      {
        foreach (var export in container.GetExports<IReferenceTerminalPreamble>())
        {
          Console.WriteLine("IReferenceTerminalPreamble: " + export.Value.GetType().Name);
        }

        // Metadata comes back as a dictionary, so a part exported without an UdrNamespace key
        // makes this indexer throw KeyNotFoundException.
        foreach (var export in container.GetExports<IUdrPropertyNodePreamble, IDictionary<string, object>>())
        {
          Console.WriteLine("IUdrPropertyNodePreamble: " + export.Value.GetType().Name + " for " + export.Metadata["UdrNamespace"]);
        }

        foreach (var export in container.GetExports<IUdrPropertyNodePostamble, IDictionary<string, object>>())
        {
          Console.WriteLine("IUdrPropertyNodePostamble: " + export.Value.GetType().Name + " for " + export.Metadata["UdrNamespace"]);
        }

        foreach (var export in container.GetExports<EnvoyServiceFactory, IDictionary<string, object>>())
        {
          Console.WriteLine("EnvoyServiceFactory: " + export.Value.GetType().Name + " of " + ((Type)export.Metadata["ServiceType"]).Name);
        }

        CompileSampleProperty(container);
        Console.WriteLine("Devices that the name-control provider lists:");
        // Result blocks until the listing completes. It passes a fresh, empty instance dictionary
        // and no target.
        foreach (var device in CreateNameControlProvider(container).GetResourcesAsync(new InstanceDataDictionary(), null).Result)
        {
          Console.WriteLine("  " + device.Name);
        }
      }
    }

    /// <summary>
    /// Gets the name-control provider as the host does: from the envoy service factory that MEF exports.
    /// </summary>
    public static INameControlProvider CreateNameControlProvider(CompositionContainer container)
    {
      // Single throws unless exactly one exported factory names INameControlProvider as its
      // ServiceType.
      var factory = container.GetExports<EnvoyServiceFactory, IDictionary<string, object>>().Single(export => (Type)export.Metadata["ServiceType"] == typeof(INameControlProvider)).Value;
      // Host must be set before GetService, so the factory can create objects whose imports come
      // from this same container.
      factory.Host = new CompositionHost(container);
      return (INameControlProvider)factory.GetService();
    }

    /// <summary>
    /// Creates the call of a sample string property of the UDR class, with its terminals.
    /// </summary>
    public static MethodCall CreateSamplePropertyCall(Diagram diagram)
    {
      var builder = new NativeMethodTypeBuilder("niusrp2.*", "SampleStringProperty", CallingConvention.StdCall) { ReturnType = PFTypes.Int32 };
      // A pointer parameter becomes an in/out parameter of what it points to. This one yields
      // "UDR_Session in" and "UDR_Session out" of UInt32, the names CompileSampleProperty looks
      // up.
      builder.AddParameter(PFTypes.UInt32.MakePointer(), "UDR_Session");
      builder.AddParameter(NativeMethodParameterType.CString, "UDR_PropertyValue");
      // A by-value parameter gets only one input, named "Argument_Length", and no output.
      builder.AddParameter(PFTypes.Int32, "Argument_Length");
      builder.AddParameter(PFTypes.Error.MakePointer(), "MethodReturnedError");
      var methodType = builder.CreateNativeMethodType();
      var methodCall = MethodCall.CreateWithErrorTerminals(diagram, methodType, methodType.GetExtendedQualifiedName());
      // Without this the call would have only #ei and #eo, and every lookup of a parameter
      // terminal by name would fail.
      methodCall.UpdateTerminals();
      return methodCall;
    }

    /// <summary>
    /// Compiles the sample property as the host does: the reference-terminal preamble on the session
    /// input, then the property-node parts of the UDR class's namespace, printing what each adds.
    /// </summary>
    private static void CompileSampleProperty(CompositionContainer container)
    {
      // The namespace "niUSRP.udr" is what PartsFor compares with each part's UdrNamespace
      // metadata.
      var udrClass = NIType.CreateUdrClassType("niUSRP.udr", "niUSRPClass");
      var diagram = new Diagram();
      var methodCall = CreateSamplePropertyCall(diagram);
      foreach (var input in methodCall.InputTerminals)
      {
        // The session input gets a refnum constant of the UDR class type. Every other input, #ei
        // included, gets its type's default value.
        var source = input.Name == "UDR_Session in" ? Constant.Create(diagram, "usrp refnum", udrClass) : Constant.CreateConstantWithDefaultValue(diagram, input.DataType);
        WiringHelpers.WireTogether(source.OutputTerminal, input);
      }

      var properties = Array.Empty<IUdrProperty>();
      // Taken after the constants and the call exist, so the first PrintAdded shows only what the
      // preambles add.
      var nodeCount = diagram.Nodes.Count;
      foreach (var preamble in container.GetExportedValues<IReferenceTerminalPreamble>().Where(part => part.ShouldExecute(udrClass)))
      {
        // InputTerminals[0] is #ei, because the constructor adds the error terminals before
        // UpdateTerminals adds the parameters.
        preamble.ExecutePreamble(methodCall.InputTerminals.Single(input => input.Name == "UDR_Session in"), methodCall.InputTerminals[0]);
      }

      PrintAdded("Reference-terminal preamble", diagram, ref nodeCount);
      // Keys are "#ei", "UDR_Session in", "UDR_PropertyValue in", "Argument_Length" and
      // "MethodReturnedError in". Preambles may replace the sources, and the map is written back
      // below.
      var inputs = methodCall.InputTerminals.ToDictionary(input => input.Name, input => input.ConnectedTerminal);
      foreach (var preamble in PartsFor<IUdrPropertyNodePreamble>(container, udrClass))
      {
        preamble.Decompose(udrClass, properties, methodCall.MethodType, methodCall.MethodName, inputs);
      }

      // WireTogether replaces any earlier wire, so each input ends up fed by whatever the map now
      // holds. A removed key throws here.
      methodCall.InputTerminals.ForEach(input => WiringHelpers.WireTogether(inputs[input.Name], input));
      PrintAdded("Property-node preamble", diagram, ref nodeCount);
      PrintNodes(new[] { methodCall }, "  then ");
      // OutputTerminals[0] is #eo, which the constructor adds before "return".
      var outputs = new Dictionary<string, MethodOutputTerminalInfo> { ["MethodNodeError"] = new MethodOutputTerminalInfo { MethodTerminal = methodCall.OutputTerminals[0] } };
      // Only in/out parameters have outputs. This adds UDR_Session, UDR_PropertyValue and
      // MethodReturnedError, and skips Argument_Length.
      foreach (var parameter in methodCall.MethodType.GetParameters().Where(parameter => parameter.IsInOut))
      {
        outputs[parameter.Name] = new MethodOutputTerminalInfo { MethodTerminal = methodCall.GetTerminalInfo(parameter).Output };
      }

      foreach (var postamble in PartsFor<IUdrPropertyNodePostamble>(container, udrClass))
      {
        // A postamble may swap an entry's MethodTerminal so that later readers take the value from
        // a node it added.
        postamble.Decompose(udrClass, properties, methodCall.MethodType, methodCall.MethodName, outputs);
      }

      PrintAdded("Property-node postamble", diagram, ref nodeCount);
      Console.WriteLine("  MethodReturnedError now comes from " + outputs["MethodReturnedError"].MethodTerminal);
    }

    /// <summary>
    /// Gives the property-node parts whose export metadata names the UDR class's namespace.
    /// </summary>
    private static IEnumerable<T> PartsFor<T>(CompositionContainer container, NIType udrClass)
    {
      // Lazy: a part is created only when the caller's foreach reaches its Value.
      return container.GetExports<T, IDictionary<string, object>>().Where(part => udrClass.IsOfUdrNamespace((string)part.Metadata["UdrNamespace"])).Select(part => part.Value);
    }

    /// <summary>
    /// Prints the nodes added to the diagram since nodeCount, with what feeds each of their inputs.
    /// </summary>
    private static void PrintAdded(string part, Diagram diagram, ref int nodeCount)
    {
      Console.WriteLine(part + " added:");
      // Node constructors append to Nodes, so everything past the baseline was added by the last
      // stage. Nested case diagrams are printed by PrintNodes itself.
      PrintNodes(diagram.Nodes.Skip(nodeCount), "  ");
      // Advances the baseline so the next stage's report starts after these nodes.
      nodeCount = diagram.Nodes.Count;
    }

    private static void PrintNodes(IEnumerable<Node> nodes, string indent)
    {
      foreach (var node in nodes)
      {
        Console.WriteLine(indent + node + ": " + string.Join(", ", node.InputTerminals.Select(input => input.Name + " <- " + input.ConnectedTerminal)));
        // Non-case nodes get an empty list, so only a case structure's inner diagrams are printed,
        // recursively, with a deeper indent.
        foreach (var caseDiagram in (node as CaseStructure)?.Diagrams ?? new List<Diagram>())
        {
          Console.WriteLine(indent + "  case " + caseDiagram.Index + ":");
          PrintNodes(caseDiagram.Nodes, indent + "    ");
        }
      }
    }
  }
}
