/*
 * Checks the name-control provider that Program.CreateNameControlProvider builds from a MEF
 * catalog of the plug-in assembly. The NIUSRP_DEVICES environment variable drives the device list,
 * and it is set through the C library so that native code loaded by the plug-in sees it. Tests
 * that must not see an earlier list make a new provider. One test loads a copy of the plug-in
 * through its own load context, so that the native libraries it imports cannot be found beside it.
 */
namespace NationalInstruments.UsrpHost.Tests
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition.Hosting;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Runtime.Loader;
  using System.Threading.Tasks;
  using NationalInstruments.ExecutionFramework;
  using NationalInstruments.SourceModel.Envoys;
  using NationalInstruments.UsrpHost.Example;
  using NationalInstruments.UsrpHost.Refnum;
  using Xunit;

  /// <summary>
  /// The name-control provider as the host gets it from the exported factory, over the driver stand-in.
  /// </summary>
  public class NameControlProviderTests
  {
    [Fact]
    public async Task ListsEachDeviceAddressOfTheDriverTrimmedAndNoneWithoutDevices()
    {
      // Entries are split on semicolons and fields on commas, and the listed address is the first
      // field, trimmed. An empty value and an unset variable both list nothing.
      setenv("NIUSRP_DEVICES", " usrp-a ,S1,M1;usrp-b,S2,M2", 1);
      Assert.Equal(new[] { "usrp-a", "usrp-b" }, await Devices(CreateProvider()));
      setenv("NIUSRP_DEVICES", string.Empty, 1);
      Assert.Empty(await Devices(CreateProvider()));
      unsetenv("NIUSRP_DEVICES");
      Assert.Empty(await Devices(CreateProvider()));
    }

    [Fact]
    public async Task KeepsItsListUntilRefreshedButNotAfterADriverError()
    {
      var provider = CreateProvider();
      // An entry with only an address lists nothing. The provider then reports a change, so the
      // next query reads the variable again instead of keeping the empty list.
      setenv("NIUSRP_DEVICES", "usrp-a", 1);
      Assert.Empty(await Devices(provider));
      Assert.True(provider.HaveResourcesChanged(null, null));
      setenv("NIUSRP_DEVICES", "usrp-a,S1,M1", 1);
      Assert.Equal(new[] { "usrp-a" }, await Devices(provider));
      // Once a list has been read, it is kept until Refresh, and no change is reported.
      setenv("NIUSRP_DEVICES", "usrp-b,S2,M2", 1);
      Assert.Equal(new[] { "usrp-a" }, await Devices(provider));
      Assert.False(provider.HaveResourcesChanged(null, null));
      provider.Refresh(null, null);
      Assert.True(provider.HaveResourcesChanged(null, null));
      Assert.Equal(new[] { "usrp-b" }, await Devices(provider));
    }

    [Fact]
    public void ServesTheUdrClassWithPlainTextEditing()
    {
      var provider = CreateProvider();
      Assert.Equal(new[] { "niUSRP.udr" }, provider.SupportedUdrNamespaces);
      Assert.Equal(new[] { "niUSRPClass" }, provider.SupportedUdrClasses);
      // Null arguments are accepted by all of these calls.
      Assert.Equal(NameControlProperties.SupportedResources | NameControlProperties.HasBrowse | NameControlProperties.HasCreateNew, provider.GetValidProperties(null, null));
      Assert.Null(provider.Browse(null, null));
      Assert.Null(provider.CreateNew(null, null));
    }

    [Fact]
    public void GivesThe16x16GlyphForSize16AndThe24x24GlyphOtherwise()
    {
      var provider = CreateProvider();
      var small = provider.GetIcon(null, null, NameControlIconSize.Size16, null);
      var large = provider.GetIcon(null, null, NameControlIconSize.Size24, null);
      Assert.Equal((16, 16), (small.Width, small.Height));
      Assert.Equal((24, 24), (large.Width, large.Height));
    }

    [Fact]
    public async Task ListsNoDeviceWithoutTheDriverLibrary()
    {
      // Only the plug-in assembly is copied into the new folder, so the native libraries it
      // imports are missing there.
      var folder = Directory.CreateTempSubdirectory().FullName;
      var path = Path.Combine(folder, "UsrpHost.dll");
      File.Copy(typeof(UsrpNameControlProviderFactory).Assembly.Location, path);
      setenv("NIUSRP_DEVICES", "usrp-a,S1,M1", 1);
      // The variable names a device, so the empty list comes from the failed library load, not
      // from an empty variable.
      Assert.Empty(await Devices(CreateProvider(new PlugInLoadContext(folder).LoadFromAssemblyPath(path))));
    }

    /// <summary>
    /// setenv writes the C library's environment, which native code reads. An overwrite of 1
    /// replaces any earlier value.
    /// </summary>
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    private static extern int unsetenv(string name);

    private static INameControlProvider CreateProvider(Assembly plugIn = null)
    {
      // Each call makes a new container, so each provider starts with no list read.
      return Program.CreateNameControlProvider(new CompositionContainer(new AssemblyCatalog(plugIn ?? typeof(UsrpNameControlProviderFactory).Assembly)));
    }

    private static async Task<IEnumerable<string>> Devices(INameControlProvider provider)
    {
      // ToList reads the names once, so the result stays as it was even if the provider's list
      // changes later.
      return (await provider.GetResourcesAsync(new InstanceDataDictionary(), null)).Select(device => device.Name).ToList();
    }

    /// <summary>
    /// Loads a plug-in, and the native libraries it imports, from the plug-in's own folder.
    /// </summary>
    private sealed class PlugInLoadContext : AssemblyLoadContext
    {
      private readonly string _folder;

      /// <summary>
      /// Passing true makes the context collectible.
      /// </summary>
      public PlugInLoadContext(string folder) : base(true)
      {
        _folder = folder;
      }

      protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
      {
        // The name is used as given, with no prefix or extension added, so only a file of that
        // exact name in the folder loads. Otherwise the load throws.
        return LoadUnmanagedDllFromPath(Path.Combine(_folder, unmanagedDllName));
      }
    }
  }
}
