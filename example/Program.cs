namespace NationalInstruments.UsrpHost.Example
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition.Hosting;
  using System.IO;
  using NationalInstruments.Dfir.Transforms;
  using NationalInstruments.SourceModel.Envoys;
  using NationalInstruments.VI.Dfir;

  /// <summary>
  /// The start: does the host's part. It loads the plug-in through MEF and prints what it exports.
  /// </summary>
  public static class Program
  {
    public static void Main()
    {
      var catalog = new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, "UsrpHost.dll"));
      using (var container = new CompositionContainer(catalog))
      {
        foreach (var export in container.GetExports<IReferenceTerminalPreamble>())
        {
          Console.WriteLine("IReferenceTerminalPreamble: " + export.Value.GetType().Name);
        }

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
      }
    }
  }
}
