// Stand-in for the host program's envoy services and the name-control provider interface.
// INameControlProvider leaves GetBrush out: its WPF return type would stop every implementing class
// from loading where WPF does not run.
namespace NationalInstruments.SourceModel.Envoys
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Threading.Tasks;
  using NationalInstruments.Core;
  using NationalInstruments.ExecutionFramework;

  /// <summary>A service that a factory makes for the host.</summary>
  public abstract class EnvoyService
  {
  }

  /// <summary>Makes a service for the host, which sets Host before it asks.</summary>
  public abstract class EnvoyServiceFactory
  {
    public CompositionHost Host { get; set; }

    public EnvoyService GetService() => CreateService();

    protected abstract EnvoyService CreateService();
  }

  /// <summary>Exports an envoy service factory, with its ServiceType as metadata.</summary>
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExportEnvoyServiceFactoryAttribute : ExportAttribute
  {
    public ExportEnvoyServiceFactoryAttribute(Type serviceType) : base(typeof(EnvoyServiceFactory))
    {
      ServiceType = serviceType;
    }

    public Type ServiceType { get; }
  }

  /// <summary>The name control that a provider serves.</summary>
  public interface INameControlTarget
  {
  }

  /// <summary>Lists a driver's resources for the host's name control.</summary>
  public interface INameControlProvider
  {
    IEnumerable<string> SupportedUdrNamespaces { get; }

    IEnumerable<string> SupportedUdrClasses { get; }

    Task<IEnumerable<IONameControlResource>> GetResourcesAsync(InstanceDataDictionary instanceData, INameControlTarget target);

    bool HaveResourcesChanged(InstanceDataDictionary instanceData, INameControlTarget target);

    void Refresh(InstanceDataDictionary instanceData, INameControlTarget target);

    string Browse(InstanceDataDictionary instanceData, INameControlTarget target);

    string CreateNew(InstanceDataDictionary instanceData, INameControlTarget target);

    NameControlProperties GetValidProperties(InstanceDataDictionary instanceData, INameControlTarget target);

    NineGridData GetIcon(InstanceDataDictionary instanceData, string selectedResource, NameControlIconSize iconSize, INameControlTarget target);
  }
}
