/*
 * Names the damage table and seeds three dictionaries that describe a vehicle damage: body parts,
 * damage kinds and repair kinds. Init hands the optional caller transaction to
 * TransactionHelper.InTransaction. Every AddDictIfNotExist and AddValueIfNotExists call inside
 * then uses the transaction t that InTransaction supplies.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dictionaries;

namespace DRADELIN.Base.AutoDamages
{
   public class AutoDamagesConfig
   {
      public static string TableName = "auto_damages";
      public const string DamagesDetailsDictCode = "dicts_damages_details";//словарь кузовных деталей (крыша, левый порог и т.д.)
      public const string DamagesTypesDictCode = "dicts_damages_types";//словарь типов повреждений (зарапина, скол и т.д.)
      public const string RepairTypesDictCode = "dicts_repair_types";//словарь типов ремонта (окраска, полировка, замена и т.д.)

      /// <summary>
      /// Every call inside uses t, not tran, so all the registrations go through the same
      /// transaction.
      /// </summary>
      public static void Init(IDbTransaction tran = null) => TransactionHelper.InTransaction(
         t =>
      {
         // The body-part dictionary has 33 entries, each with a title, a code and a sort order.
         // Code suffixes follow the titles: f and b for front and rear, l and r for left and
         // right, as in wheel_f_l for the front left wheel.
         DictInfo damagesDetailsDict = DRADELIN.Base.Dictionaries.Config.AddDictIfNotExist("Кузовные детали ТС", DamagesDetailsDictCode, true, false, t);

         damagesDetailsDict.AddValueIfNotExists("Переднее левое колесо", "wheel_f_l", 1, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Переднее правое колесо", "wheel_f_r", 2, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Заднее левое колесо", "wheel_b_l", 3, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Заднее правое колесо", "wheel_b_r", 4, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Передний бампер", "bumper_f", 5, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Задний бампер", "bumper_b", 6, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Зеркало левое", "mirror_l", 7, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Зеркало правое", "mirror_r", 8, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Передняя левая фара", "light_f_l", 9, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Передняя правая фара", "light_f_r", 10, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Задняя левая фара", "light_b_l", 11, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Задняя правая фара", "light_b_r", 12, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Переднее левое крыло", "wing_f_l", 13, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Переднее правое крыло", "wing_f_r", 14, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Заднее левое крыло", "wing_b_l", 15, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Заднее правое крыло", "wing_b_r", 16, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Передняя левая дверь", "door_f_l", 17, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Передняя правая дверь", "door_f_r", 18, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Задняя левая дверь", "door_b_l", 19, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Задняя правая дверь", "door_b_r", 20, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Крышка багажника", "trunk", 21, "", t, true);
         // This entry shares sort order 21 with the trunk lid above. The order numbers 1 to 32
         // therefore cover 33 entries, and the numbers alone don't order these two.
         damagesDetailsDict.AddValueIfNotExists("Крышка багажника (сбоку)", "trunk_down", 21, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Капот", "hood", 22, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Лобовое стекло", "glass_f", 23, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Заднее стекло", "glass_b", 24, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Решетка радиатора", "radiatorgrill", 25, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Порог левый", "doorstep_l", 26, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Порог правый", "doorstep_r", 27, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Стекло передней левой двери", "doorglass_f_l", 28, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Стекло передней правой двери", "doorglass_f_r", 29, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Стекло задней левой двери", "doorglass_b_l", 30, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Стекло задней правой двери", "doorglass_b_r", 31, "", t, true);
         damagesDetailsDict.AddValueIfNotExists("Крыша", "roof", 32, "", t, true);

         // Damage kinds use the strings "1" to "8" as codes, equal to their sort orders. The last
         // entry, "Другое" (other), is the catch-all.
         DictInfo damageTypeDict = DRADELIN.Base.Dictionaries.Config.AddDictIfNotExist("Типы повреждений детали ТС", DamagesTypesDictCode, true, false, t);

         damageTypeDict.AddValueIfNotExists("Скол", "1", 1, "", t, true);
         damageTypeDict.AddValueIfNotExists("Царапина", "2", 2, "", t, true);
         damageTypeDict.AddValueIfNotExists("Вмятина", "3", 3, "", t, true);
         damageTypeDict.AddValueIfNotExists("Трещина", "4", 4, "", t, true);
         damageTypeDict.AddValueIfNotExists("Отсутсвует", "5", 5, "", t, true);
         damageTypeDict.AddValueIfNotExists("Повреждение", "6", 6, "", t, true);
         damageTypeDict.AddValueIfNotExists("Повреждение салона", "7", 7, "", t, true);
         damageTypeDict.AddValueIfNotExists("Другое", "8", 8, "", t, true);

         // Repair kinds follow the same pattern with codes "1" to "4": painting, polishing,
         // replacement and other.
         DictInfo repairTypeDict = DRADELIN.Base.Dictionaries.Config.AddDictIfNotExist("Типы ремонта повреждений", RepairTypesDictCode, true, false, t);

         repairTypeDict.AddValueIfNotExists("Окраска", "1", 1, "", t, true);
         repairTypeDict.AddValueIfNotExists("Полировка", "2", 2, "", t, true);
         repairTypeDict.AddValueIfNotExists("Замена", "3", 3, "", t, true);
         repairTypeDict.AddValueIfNotExists("Другое", "4", 4, "", t, true);

      }, tran);
   }
}
