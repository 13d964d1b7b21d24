// Stand-in for the host program's composition host and its icon resources.
namespace NationalInstruments.Core
{
  using System;
  using System.ComponentModel.Composition;
  using System.ComponentModel.Composition.Hosting;
  using System.Reflection;
  using System.Xml.Linq;

  /// <summary>Creates plug-in objects and satisfies their imports from the host's MEF container.</summary>
  public class CompositionHost
  {
    private readonly CompositionContainer _container;

    public CompositionHost(CompositionContainer container)
    {
      _container = container;
    }

    public T CreateInstance<T>()
      where T : class, new()
    {
      var instance = new T();
      _container.SatisfyImportsOnce(instance);
      return instance;
    }
  }

  /// <summary>Names resources that an assembly carries.</summary>
  public static class ResourceHelpers
  {
    public static Uri MakeResourceUri(Type type, string path) => new Uri("resource:///" + type.Assembly.GetName().Name + ";component/" + path);
  }

  /// <summary>A 9-grid icon, loaded from an XML resource whose root gives its Width and Height.</summary>
  public class NineGridData
  {
    public int Width { get; private set; }
    public int Height { get; private set; }

    /// <summary>Loads the icon that a resource URI names; a missing resource fails.</summary>
    public static NineGridData FromUri(Uri uri)
    {
      var parts = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/').Split(";component/");
      using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
      {
        var root = XDocument.Load(stream).Root;
        return new NineGridData { Width = (int)root.Attribute("Width"), Height = (int)root.Attribute("Height") };
      }
    }
  }
}
