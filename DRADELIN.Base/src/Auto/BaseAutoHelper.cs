/*
 * Extension method that turns an ObserverLocationUsingTerritory value into the Russian label shown
 * in the base view, for example "В зоне" (in zone) for Inside or "Тревога маяка" (beacon alarm)
 * for SigmaAlert.
 */
using DRADELIN.Base.Observers;

namespace DRADELIN.Base.Auto
{
    public static class BaseAutoHelper
    {
      public static string ToBaseViewRepresentation(this ObserverLocationUsingTerritory usingTerritory)
      {
         switch (usingTerritory)
         {
            case ObserverLocationUsingTerritory.Inappropriate:
               {
                  return "Неизвестно";
               }
            case ObserverLocationUsingTerritory.LastTimeOutside:
               {
                  return "Был за зоной";
               }
            case ObserverLocationUsingTerritory.LastTimeInside:
               {
                  return "Был в зоне";
               }
            case ObserverLocationUsingTerritory.Outside:
               {
                  return "За зоной";
               }
            case ObserverLocationUsingTerritory.Inside:
               {
                  return "В зоне";
               }
            case ObserverLocationUsingTerritory.SigmaAlert:
               {
                  return "Тревога маяка";
               }
            case ObserverLocationUsingTerritory.MultySigmaAlert:
               {
                  return "Повторные тревоги маяка";
               }
            case ObserverLocationUsingTerritory.MultyOutsideUsingTerritory:
               {
                  return "Повторные выезды за зону";
               }
         }
         // A value not matched by any of the eight cases falls through the switch and gets an
         // empty label, for example an integer cast to the enum.
         return "";
      }
    }
}
