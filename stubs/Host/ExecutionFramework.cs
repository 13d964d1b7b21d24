// Stand-in for the host program's name-control data.
namespace NationalInstruments.ExecutionFramework
{
  using System;
  using System.Collections.Generic;

  /// <summary>One resource that a name control lists.</summary>
  public record struct IONameControlResource(string Name);

  /// <summary>Data that the host keeps for one name control.</summary>
  public class InstanceDataDictionary : Dictionary<string, object>
  {
  }

  /// <summary>What a name control offers its user.</summary>
  [Flags]
  public enum NameControlProperties
  {
    SupportedResources = 1,
    HasBrowse = 2,
    HasCreateNew = 4,
  }

  /// <summary>The size at which a name control shows its icon.</summary>
  public enum NameControlIconSize
  {
    Size16,
    Size24,
  }
}
