namespace DRADELIN.Controls
{
  /// <summary>
  /// Explicit values; Unknown is -1 so Normal stays zero, the default.
  /// </summary>
  public enum DataValueTypes
  {
    Unknown = -1,
    Normal = 0,
    Danger = 1,
    Result = 2,
    Warning = 3,
    Disabled = 4,
    Blue = 5,
    Teal = 6,
    Violet = 7,
    String = 8,
    AutoString = 9,
    SimpleAutoString = 10,
    dvString = 11,
  }
}
