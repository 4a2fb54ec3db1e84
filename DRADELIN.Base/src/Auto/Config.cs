using System;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Auto
{
   /// <summary>
   /// Static settings for the auto catalog, meant to be filled at startup.
   /// </summary>
   public class Config
   {
      /// <summary>
      /// Catalog id of vehicle items, used by VehicleItemsFactory and its AddAuto.
      /// </summary>
      public const long CatalogId = 12;

      /// <summary>
      /// Concrete AutoInfo subtype. It is built through Activator and needs a constructor that
      /// takes an Item.
      /// </summary>
      public static Type AutoType;

      /// <summary>
      /// Фабрика для работы с автомобилями
      /// </summary>
      public static IBaseObjectFactory AutoItemsFactory;
   }

}
