// Stand-in for the host program's value ranges.
namespace NationalInstruments.CommonModel
{
  /// <summary>The values that select one case of a case structure.</summary>
  public record DataRange(object Value)
  {
    public static DataRange CreateSingleValueRange(object value) => new DataRange(value);
  }
}
