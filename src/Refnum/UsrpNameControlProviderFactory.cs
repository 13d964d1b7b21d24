namespace NationalInstruments.UsrpHost.Refnum
{
  using NationalInstruments.Core;
  using NationalInstruments.ExecutionFramework;
  using NationalInstruments.SourceModel.Envoys;
  using NationalInstruments.UsrpHost.Common;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading.Tasks;
  using System.Windows.Media;

  // Plugin factory
  [ExportEnvoyServiceFactoryAttribute(typeof(INameControlProvider))]
  public class UsrpNameControlProviderFactory : EnvoyServiceFactory
  {
    /// <summary>
    /// Creates a new instance of the service
    /// </summary>
    /// <returns>The new instance of the service</returns>
    protected override EnvoyService CreateService()
    {
      // The host creates the provider so that its imports are satisfied; each call yields a new
      // provider with its own cache and refresh flag.
      return this.Host.CreateInstance<UsrpNameControlProvider>();
    }
  }
  
  /// <summary>
  /// Methods to present the resources obtained from the USRP Host driver.
  /// </summary>
  public class UsrpNameControlProvider : EnvoyService, INameControlProvider
  {
    /// <summary>
    /// If the refresh was handled and it should not try to refresh the resources again.
    /// </summary>
    private bool _refreshHandled;

    /// <summary>
    /// Forces the first GetResources call to query the driver even though no Refresh has happened
    /// yet.
    /// </summary>
    private bool _firstRun = true;

    /// <summary>
    /// Gets the resources from the USRP Host driver or returns an empty enumerable if it could not find any device.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <returns>The resources that will be sent to LabVIEW (the devices that should be displayed).</returns>
    public IEnumerable<IONameControlResource> GetResources(InstanceDataDictionary instanceData)
    {
      try 
      {
        // Queries the driver only after a Refresh or on the very first call; otherwise the cached
        // list is returned unchanged.
        if (!_refreshHandled || _firstRun)
        {
          // Clearing first means a throw from the driver call leaves no stale list behind for a
          // later call.
          _deviceList = null;
          // Passing size zero with a null array asks the driver only for the device count, which
          // comes back through this reference.
          var devCount = 0;
          // Find the current number of devices
          var resultant = NativeMethods.niUSRP_FindDevices_Fast(0, null, ref devCount);
          
          // If there is no devices, return an empty enumerable.
          if (resultant != 0)
          {
            // A nonzero driver result is treated as failure; _refreshHandled stays false, so the
            // next call queries the driver again.
            _firstRun = false;
            return Enumerable.Empty<IONameControlResource>();
          }

          // Create a device list based on the device count.
          _deviceList = new NativeMethods.UsrpDevice[devCount];
          // Each field is pre-filled to its full 128-character length so the marshaller hands the
          // driver buffers of the size it writes into.
          for (var i = 0; i < devCount; i++)
          {
            _deviceList[i] = new NativeMethods.UsrpDevice(new string(' ', AddressLength), new string(' ', ModelLength), new string(' ', SerialNumberLength));
          }
          // Populate the index array with the device list information
          resultant = NativeMethods.niUSRP_FindDevices_Fast(devCount, _deviceList, ref devCount);

          // If there is no devices, return an empty enumerable.
          if (resultant != 0)
          {
            _firstRun = false;
            return Enumerable.Empty<IONameControlResource>();
          }

          // The second call can report fewer devices than the first; only the filled entries are kept.
          Array.Resize(ref _deviceList, devCount);

          // Only a full, successful query stops further queries until the next Refresh.
          _firstRun = false;
          // After obtaining the correct data, mark this provider as a refreshed one.
          _refreshHandled = true;
        }

        // If someone passes a null list, make an empty one to avoid a lot of ifs in the rest of the codebase.
        if (_deviceList == null)
        {
          // Reached when the cache was cleared before a driver failure, so the Select below never
          // sees null.
          _deviceList = new NativeMethods.UsrpDevice[0];
        }
      }
      catch (DllNotFoundException)
      {
        // Occurs in case there is no niusrp2 dll on the system.
        return Enumerable.Empty<IONameControlResource>();
      }

      // Select all the device's addresses, inside a struct structure that contains the address displayed in LabVIEW
      return _deviceList.Select(device => new IONameControlResource(device.Address.Trim()));
    }

    /// <summary>
    /// Gets the namespaces that correspond to this UDR.
    /// </summary>
    public IEnumerable<string> SupportedUdrNamespaces
    {
      // A lazy iterator yields the namespace each time it is enumerated.
      get
      {
        yield return UsrpRefnumConstants.UdrNamespace;
      }
    }

    /// <summary>
    /// Gets the Class that this UDR corresponds to
    /// </summary>
    public IEnumerable<string> SupportedUdrClasses
    {
      get
      {
        yield return UsrpRefnumConstants.UdrClass;
      }
    }

    /// <summary>
    /// Returns a path to the selected resource if the user brings up a file browse dialog.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>Should return a full path to a driver session resource via the "PipeIt" mechanism, or a null to trigger basic text editing mode.</returns>
    public string Browse(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // Null makes the control fall back to plain text editing.
      return null;
    }

    /// <summary>
    /// Triggered when the user wants to create a new configuration inside this driver. This is supposed to return a path.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>Should return a full path to a driver session resource via the "PipeIt" mechanism. Return null if it doesn't create a new resource.</returns>
    public string CreateNew(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // Null means no new resource is created.
      return null;
    }

    /// <summary>
    /// Triggered when the user wants to refresh the resources this driver supports. This is intended to clear caches, etc. so we can report new data on the next call of GetResources (if that's the case)
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    public void Refresh(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // The flag is only cleared here; the next GetResources call performs the driver query, and
      // HaveResourcesChanged reports true until then.
      _refreshHandled = false;
    }

    /// <summary>
    /// Get the valid properties from this NameControl
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>The valid properties you can get from a NameControl.</returns>
    public NameControlProperties GetValidProperties(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // Browse and CreateNew are advertised, yet both return null.
      return NameControlProperties.SupportedResources | NameControlProperties.HasBrowse | NameControlProperties.HasCreateNew;
    }

    /// <summary>
    /// Obtains the icon to be used in the NameControl.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="selectedResource">The resource that is currently selected in the NameControl, text version is returned here.</param>
    /// <param name="iconSize">Used to control icon sizes at different DPIs</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>Returns one 9-grid icon so that the application can resize this icon to the most fitting icon without losing quality.</returns>
    public NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize, INameControlTarget target)
    {
      // Only Size16 gets the 16x16 constant glyph; every other size uses the 24x24 control glyph.
      return NineGridData.FromUri(ResourceHelpers.MakeResourceUri(typeof(UsrpNameControlProvider), iconSize == NameControlIconSize.Size16 ? "Resources/NameConstantGlyph_16x16.xml" : "Resources/NameControlGlyph_24x24.xml"));
    }

    /// <summary>
    /// Gets the brush (to display instead of a basic gray canvas without an icon) to display for no icon case
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="selectedResource">The currently selected resource in the NameControl.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>The brush that is used as a color for 'No Icon' borders.</returns>
    public Brush GetBrush(InstanceDataDictionary instanceData, string selectedResource, INameControlTarget target)
    {
      return new SolidColorBrush(Colors.Black);
    }

    /// <summary>
    /// Determines whether the list of resources provided by GetResources has changed since the last call to GetResources.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>Return false, if the list of resources that call to GetResources returns has not changed, true if it has changed.</returns>
    /// <remarks>This is also called to determine icon changes, even if not required in the driver.</remarks>
    public bool HaveResourcesChanged(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // Reports a change whenever a driver query is still pending, including after a failed query.
      return !_refreshHandled;
    }

    /// <summary>
    /// Asynchronously retrieves a list of IONames that are supported by this driver.
    /// </summary>
    /// <param name="instanceData">Instance data stored on this driver instance. Stored by instance, so data for one loaded VI will not reflect on other loaded references.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    /// <returns>An enumeration of IONames that are supported by this driver.</returns>
    public Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData, INameControlTarget target)
    {
      // The lock serializes access to the shared cache and flags. Because the work runs
      // synchronously, the task is already complete when it is returned.
      lock (this)
      {
        return Task.FromResult(GetResources(instanceData));
      }
    }

    /// <summary>
    /// Triggered when NameControl value changes.
    /// </summary>
    /// <param name="instanceData">The updated instance data.</param>
    /// <param name="selectedResource">The resource that is currently selected in the NameControl.</param>
    /// <param name="target">The NameControl that this text belongs to.</param>
    public void ValueUpdated(InstanceDataDictionary instanceData, string selectedResource, INameControlTarget target)
    {
    }

    /// <summary>
    /// Native methods from the USRP Host driver (windows specific)
    /// </summary>
    private class NativeMethods
    {
      /// <summary>
      /// The private constructor keeps this holder of P/Invoke declarations from being
      /// instantiated.
      /// </summary>
      private NativeMethods()
      {
      }

      /// <summary>
      /// UsrpDevice struct definition, linked to the native call
      /// </summary>
      public struct UsrpDevice
      {
        /// <summary>
        /// The address given to USRP (not the visa resource name => user has to know if there is an address pre_fix)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = AddressLength)]
        public string Address;
        /// <summary>
        /// USRP's serial number
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SerialNumberLength)]
        public string SerialNumber;
        /// <summary>
        /// USRP's model
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ModelLength)]
        public string Model;

        /// <summary>
        /// Constructor to create the device struct.
        /// </summary>
        /// <param name="addr">The 128 array of strings</param>
        /// <param name="model">The 128 array of strings</param>
        /// <param name="sn">The 128 array of strings</param>
        public UsrpDevice(string addr, string model, string sn)
        {
          Address = addr;
          Model = model;
          SerialNumber = sn;
        }
      }

      /// <summary>
      /// Populates the array of structures given (to the struct above).
      /// </summary>
      /// <param name="devicesArraySize">The size of the devices buffer.</param>
      /// <param name="devices">The native method array of structs does not throw, it just writes on a previously allocated memory place.</param>
      /// <param name="num_devices">The number of devices that were populated on the array.</param>
      /// <returns>The error code for the query.</returns>
      [DllImport(UsrpHostConstants.UsrpDllName, EntryPoint = "niUSRP_FindDevices_Fast", CallingConvention = CallingConvention.StdCall)]
      public static extern int niUSRP_FindDevices_Fast(int devicesArraySize, [In, Out] UsrpDevice[] devices, ref int num_devices);
    }

    /// <summary>
    /// The size, in bytes, that an address can have when being sent to driver.
    /// </summary>
    private const int AddressLength = 128;

    /// <summary>
    /// The size, in bytes, that a serial number can have when being sent to driver.
    /// </summary>
    private const int SerialNumberLength = 128;

    /// <summary>
    /// The size, in bytes, that a model can have when being sent to driver.
    /// </summary>
    private const int ModelLength = 128;

    /// <summary>
    /// A device list that will be populated by native call to USRP Host driver.
    /// </summary>
    private NativeMethods.UsrpDevice[] _deviceList;
  }
}
