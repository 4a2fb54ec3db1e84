/*
 * Builds the default inspection checklist of car body parts and holds the per-part state of an
 * inspection: paint and replacement flags, damages, photos and two costs. GetCarParts is the only
 * method; it returns a fresh list for a body type, and every name other than the sedan one falls
 * back to the sedan set. Step_Body keeps such a list in Parts and totals it. TotalReplacementSumm
 * adds DetailCost for each part with at least one damage whose RepairType is "замена" in any
 * letter case. TotalDamagesSumm adds WorkCost for each part with at least one damage of another
 * repair type, so a part with both kinds counts in both totals.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Images.Dom;

namespace LANBEREX.Shared
{
    /// <summary>
    /// Деталь автомобиля
    /// </summary>
    public class CarPart
    {
        /// <summary>
        /// Заголовок детали
        /// </summary>
        public string Title = "";

        /// <summary>
        /// Сокращенный заголовок детали (для боковой панели)
        /// </summary>
        public string ShortTitle = "";

        /// <summary>
        /// Код в схеме
        /// </summary>
        public string Code = "";

        /// <summary>
        /// Состояние: окрашен или нет
        /// </summary>
        public bool PartColored = false;

        /// <summary>
        /// Состояние: заменен или нет
        /// </summary>
        public bool PartChanged = false;

        /// <summary>
        /// Повреждения детали
        /// </summary>
        public List<PartDamage> Damages = new List<PartDamage>();

        /// <summary>
        /// Фотографии детали
        /// </summary>
        public List<XImage> Photos = new List<XImage>();

        /// <summary>
        /// Сумма деталей за все работы
        /// </summary>
        public double DetailCost = 0;

        /// <summary>
        /// Сумма за работы
        /// </summary>
        public double WorkCost = 0;

        /// <summary>
        /// Перечень деталей автомобиля
        /// </summary>
        /// <param name="bodyType">Тип кузова</param>
        /// <returns></returns>
        public static List<CarPart> GetCarParts(string bodyType)
        {
            List<CarPart> list = new List<CarPart>();

            // Lower-casing makes the match ignore letter case, so "Седан" and "СЕДАН" both reach
            // the sedan branch. A null bodyType throws NullReferenceException here, before any
            // branch runs. An empty string, which is Step_Base.BodyType's default, goes to the
            // default branch and gets the sedan set.
            switch (bodyType.ToLower())
            {
                case "седан":
                    // Thirty-two parts are built on every call, so callers can change a part's
                    // damages, photos, flags or costs without touching any other list. Each part
                    // starts with empty Damages and Photos, false flags and zero costs. Title and
                    // ShortTitle are the same in every entry, and Code is the part's code in the
                    // scheme.
                    list = new List<CarPart>()
                    {
                        new CarPart() { Title = "Переднее левое колесо", ShortTitle = "Переднее левое колесо", Code = "wheel_f_l" },
                        new CarPart() { Title = "Переднее правое колесо", ShortTitle = "Переднее правое колесо", Code = "wheel_f_r" },
                        new CarPart() { Title = "Заднее левое колесо", ShortTitle = "Заднее левое колесо", Code = "wheel_b_l" },
                        new CarPart() { Title = "Заднее правое колесо", ShortTitle = "Заднее правое колесо", Code = "wheel_b_r" },
                        new CarPart() { Title = "Передний бампер", ShortTitle = "Передний бампер", Code = "bumper_f" },
                        new CarPart() { Title = "Задний бампер", ShortTitle = "Задний бампер", Code = "bumper_b" },
                        new CarPart() { Title = "Зеркало левое", ShortTitle = "Зеркало левое", Code = "mirror_l" },
                        new CarPart() { Title = "Зеркало правое", ShortTitle = "Зеркало правое", Code = "mirror_r" },
                        new CarPart() { Title = "Передняя левая фара", ShortTitle = "Передняя левая фара", Code = "light_f_l" },
                        new CarPart() { Title = "Передняя правая фара", ShortTitle = "Передняя правая фара", Code = "light_f_r" },
                        new CarPart() { Title = "Задняя левая фара", ShortTitle = "Задняя левая фара", Code = "light_b_l" },
                        new CarPart() { Title = "Задняя правая фара", ShortTitle = "Задняя правая фара", Code = "light_b_r" },
                        new CarPart() { Title = "Переднее левое крыло", ShortTitle = "Переднее левое крыло", Code = "wing_f_l" },
                        new CarPart() { Title = "Переднее правое крыло", ShortTitle = "Переднее правое крыло", Code = "wing_f_r" },
                        new CarPart() { Title = "Заднее левое крыло", ShortTitle = "Заднее левое крыло", Code = "wing_b_l" },
                        new CarPart() { Title = "Заднее правое крыло", ShortTitle = "Заднее правое крыло", Code = "wing_b_r" },
                        new CarPart() { Title = "Передняя левая дверь", ShortTitle = "Передняя левая дверь", Code = "door_f_l" },
                        new CarPart() { Title = "Передняя правая дверь", ShortTitle = "Передняя правая дверь", Code = "door_f_r" },
                        new CarPart() { Title = "Задняя левая дверь", ShortTitle = "Задняя левая дверь", Code = "door_b_l" },
                        new CarPart() { Title = "Задняя правая дверь", ShortTitle = "Задняя правая дверь", Code = "door_b_r" },
                        new CarPart() { Title = "Крышка багажника", ShortTitle = "Крышка багажника", Code = "trunk" },
                        new CarPart() { Title = "Капот", ShortTitle = "Капот", Code = "hood" },
                        new CarPart() { Title = "Лобовое стекло", ShortTitle = "Лобовое стекло", Code = "glass_f" },
                        new CarPart() { Title = "Заднее стекло", ShortTitle = "Заднее стекло", Code = "glass_b" },
                        new CarPart() { Title = "Решетка радиатора", ShortTitle = "Решетка радиатора", Code = "radiatorgrill" },
                        new CarPart() { Title = "Порог левый", ShortTitle = "Порог левый", Code = "doorstep_l" },
                        new CarPart() { Title = "Порог правый", ShortTitle = "Порог правый", Code = "doorstep_r" },
                        new CarPart() { Title = "Стекло передней левой двери", ShortTitle = "Стекло передней левой двери", Code = "doorglass_f_l" },
                        new CarPart() { Title = "Стекло передней правой двери", ShortTitle = "Стекло передней правой двери", Code = "doorglass_f_r" },
                        new CarPart() { Title = "Стекло задней левой двери", ShortTitle = "Стекло задней левой двери", Code = "doorglass_b_l" },
                        new CarPart() { Title = "Стекло задней правой двери", ShortTitle = "Стекло задней правой двери", Code = "doorglass_b_r" },
                        new CarPart() { Title = "Крыша", ShortTitle = "Крыша", Code = "roof" },
                    };

                    break;

                default:
                    // The recursive call passes "седан", which matches the case above, so it goes
                    // only one level deep and returns the same 32 parts.
                    list = GetCarParts("седан");
                    break;
            }

            // The result is never empty, because both branches assign a filled list.
            return list;
        }
    }
}
