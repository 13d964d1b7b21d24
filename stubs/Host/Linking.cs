// Stand-in for the host program's qualified names.
namespace NationalInstruments.Linking
{
  /// <summary>A name made of parts, such as a library and its entry point.</summary>
  public class ExtendedQualifiedName
  {
    private readonly string[] _parts;

    public ExtendedQualifiedName(params string[] parts)
    {
      _parts = parts;
    }

    public override string ToString() => string.Join(":", _parts);
  }
}
