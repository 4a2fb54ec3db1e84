/*
 * Maps stored photo values: null, empty or "empty" become "user" for URLs. GetRealValue also turns
 * "user" into "", so GetRealValue(GetUrlPart(null)) gives "".
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
  public static class PhotoHelper
  {
    public static string GetUrlPart(this string instance)
    {
      if (string.IsNullOrEmpty(instance) || "empty" == instance) return "user";
      return instance;
    }

    public static string GetRealValue(this string instance)
    {
      if (string.IsNullOrEmpty(instance) || "empty" == instance || "user" == instance) return "";
      return instance;
    }
  }
}
