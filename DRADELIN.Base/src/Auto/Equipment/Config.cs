/*
 * Names the table for equipment rows and registers the vehicle equipment checklist dictionary.
 * Init obtains the dictionary from AddDictIfNotExist under EquipmentDictCode and passes eleven
 * entries to AddValueIfNotExists, such as registration certificate, insurance policy, spare wheel
 * and jack. Each entry has a code and a sort order from 1 to 11.
 */
using DRADELIN.Base.Dictionaries;

namespace DRADELIN.Base.Auto.Equipment
{
   public class Config
   {
      /// <summary>
      /// EquipmentInfo stores its rows in this table, and EquipmentFactory.Get lists from it.
      /// </summary>
      public static string TableName = "auto_equipment";

      public const string EquipmentDictCode = "dicts_equipment_details";
      public static void Init()
      {
         DictInfo equipmentDict = Dictionaries.Config.AddDictIfNotExist("Комплектация ТС", EquipmentDictCode, true);

         equipmentDict.AddValueIfNotExists("СТС", "sts", 1, "");
         equipmentDict.AddValueIfNotExists("Полис ОСАГО", "osago", 2, "");
         equipmentDict.AddValueIfNotExists("Руководство по эксплуатации", "manual", 3, "");
         equipmentDict.AddValueIfNotExists("Коврики", "carpets", 4, "");
         equipmentDict.AddValueIfNotExists("Набор автомобилиста", "autoset", 5, "");
         equipmentDict.AddValueIfNotExists("Насос электрический", "pump", 6, "");
         equipmentDict.AddValueIfNotExists("Запасное колесо", "stepney", 7, "");
         equipmentDict.AddValueIfNotExists("Домкрат", "jack", 8, "");
         equipmentDict.AddValueIfNotExists("Буксировочный крюк", "towinghook", 9, "");
         equipmentDict.AddValueIfNotExists("Балонный ключ", "baloonwrench", 10, "");
         equipmentDict.AddValueIfNotExists("Щетка зимняя", "winterbrush", 11, "");
      }

   }
}
