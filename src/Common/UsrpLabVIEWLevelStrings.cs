namespace NationalInstruments.UsrpHost.Common
{
  using NationalInstruments.DataTypes;
  using NationalInstruments.SourceModel.Envoys;

  /// <summary>
  /// Common constants that are going to be referenced on both Plugins, driver wrapper and UDR level.
  /// </summary>
  internal static class UsrpHostConstants
  {
    /// <summary>
    /// UsrpDll's name.
    /// </summary>
    public const string UsrpDllName = "niusrp2.dll";

    /// <summary>
    /// Allows the code to be platform agnostic still.
    /// </summary>
    public const string UsrpPlatformAgnosticLibraryName = "niusrp2.*";
  }

  /// <summary>
  /// Constants for UDR properties that need to be accessible non locally.
  /// </summary>
  internal static class UsrpRefnumConstants
  {
    /// <summary>
    /// The UDR namespace.
    /// </summary>
    public const string UdrNamespace = "niUSRP.udr";

    /// <summary>
    /// The UDR class name.
    /// </summary>
    public const string UdrClass = "niUSRPClass";
  }
}
