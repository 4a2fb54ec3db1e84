/*
 * Holds the vehicle category enum and the helpers built around it. GetMarkaPatterns supplies
 * car-brand aliases in Latin and Cyrillic for name searches. CarTypesList exposes one CarTypeInfo
 * per category for pick lists, and each CarTypeInfo shows the Russian title from GetCarTypeName.
 * GetCarTypeByStringIndex parses a stored numeric string back into a category, so renumbering the
 * enum changes how existing strings parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Auto
{
   public class CarTypes
   {
      /// <summary>
      /// Values run from 0 to 3 (Car, Truck, ConstructionEquipment, Moto); the last two follow
      /// implicitly from Truck = 1.
      /// </summary>
      public enum CarType
      {
         Car = 0,//- легковые АТС,
         Truck = 1,//- грузовики,
         ConstructionEquipment, //- спецтехника,
         Moto //- мототехника
      }
      public static List<string> GetMarkaPatterns(string pattern=null)
      {
         // Each entry joins the aliases of one brand with '|'. Without a pattern, the caller gets
         // these joined strings unchanged.
         List<string> patterns=new List<string>();
         patterns.Add("audi|ауди");
         patterns.Add("bmw|бмв");
         patterns.Add("chevrolet|шевроле");
         patterns.Add("citroen|ситроен");
         patterns.Add("daewoo|дэу");
         patterns.Add("ford|форд");
         patterns.Add("fiat|фиат");
         patterns.Add("honda|хонда");
         patterns.Add("hyundai|хендай|хёндай");
         patterns.Add("infiniti|инфинити");
         patterns.Add("jeep|джип");
         patterns.Add("kia|киа");
         patterns.Add("lexus|лексус");
         patterns.Add("mazda|мазда");
         patterns.Add("mercedes|мерседес");
         patterns.Add("mitsubishi|митсубиси");
         patterns.Add("nissan|ниссан");
         patterns.Add("opel|опель");
         patterns.Add("peugeot|пежо");
         patterns.Add("porsche|порш|порше");
         patterns.Add("renault|рено");
         patterns.Add("toyota|тойота");
         patterns.Add("volkswagen|фольцваген|фольксваген");
         patterns.Add("volvo|вольво");
         patterns.Add("hummer|хаммер|хамер");
         if (pattern!=null)
         {
            // The pattern is lowercased and trimmed, then each entry containing it is split into
            // single aliases. For example, "BMW " becomes "bmw", matches "bmw|бмв" and yields
            // ["bmw", "бмв"]. A blank pattern matches every entry and yields all aliases, and a
            // pattern with no match yields an empty list.
            pattern = pattern.ToLower().Trim();
            patterns = patterns.Where(x => x.Contains(pattern)).SelectMany(x => x.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
         }
         return patterns;
      }


      protected static List<CarTypeInfo> _carTypesList;
      public static List<CarTypeInfo> CarTypesList
      {
         get
         {
            // The list is built on first access and kept in the static field, so every caller gets
            // the same list instance.
            if (_carTypesList == null)
            {
               _carTypesList = new List<CarTypeInfo>();
               _carTypesList.Add(new CarTypeInfo(CarType.Car));
               _carTypesList.Add(new CarTypeInfo(CarType.Truck));
               _carTypesList.Add(new CarTypeInfo(CarType.ConstructionEquipment));
               _carTypesList.Add(new CarTypeInfo(CarType.Moto));
            }
            return _carTypesList;
         }
      }

      public class CarTypeInfo
      {
         public CarTypeInfo(CarType type)
         {
            CarType = type;
         }
         /// <summary>
         /// тип атс
         /// </summary>
         public CarType CarType;
         public string CarTypeTitle
         {
            get
            {
               return GetCarTypeName(CarType);
            }
         }

         public override string ToString()
         {
            return CarTypeTitle;
         }
      }

      public static CarType GetCarTypeByStringIndex(string strVal)
      {
         CarType type = CarType.Car;
         // Null or empty input and text that is not a whole number both fall back to 0, which is
         // Car; "1" gives Truck and "3" gives Moto.
         if (String.IsNullOrEmpty(strVal))
         {
            strVal = "0";
         }
         long val=0;
         if (!long.TryParse(strVal, out val))
         {
            val = 0;
         }
         try
         {
            type = (CarType)val;
         }
         catch
         {
            type = CarType.Car;
         }
         return type;
      }

      public static string GetCarTypeName(CarType type)
      {
         string retString = "";
         switch (type)
         {
            case CarType.Car:
               {
                  retString = "Легковые АТС";
                  break;
               }
            case CarType.Truck:
               {
                  retString = "Грузовики";
                  break;
               }
            case CarType.ConstructionEquipment:
               {
                  retString = "Спецтехника";
                  break;
               }
            case CarType.Moto:
               {
                  retString = "Мототехника";
                  break;
               }
         }
         return retString;
      }
   }
}
