/*
 * Named visual styles a button can take, from Normal through Gray.
 */
namespace DRADELIN.Controls
{
  public enum XButtonStyle
  {
    Normal,
    Success,
    Alert,
    Action,
    Warnig,
    Blue,
    Green,
    Orange,
    Gray,
  }
}
