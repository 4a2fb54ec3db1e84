using System.Collections.Generic;
using System.Linq;
using LANBEREX.Fields;
using DRADELIN.Images.Dom;

namespace LANBEREX.Shared
{
    /// <summary>
    /// Шаг осмотра салона
    /// </summary>
    public class Step_Salon : Step
    {
        /// <summary>
        /// Перечень групповых полей
        /// </summary>
        public List<FieldGroup> FieldGroups = new List<FieldGroup>();

        /// <summary>
        /// Общие фото салона
        /// </summary>
        public List<XImage> SalonPhotos = new List<XImage>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public Step_Salon()
        {
            StepNumber = 2;
            StepTitle = "Техническое состояние";
        }

        /// <summary>
        /// Количество неисправностей агрегатов и систем
        /// </summary>
        public int AggregatesDamagesCount
        {
            get
            {
                int totalCnt = 0;
                // FieldGroups itself is not null-checked; setting it to null makes this getter
                // throw.
                foreach (FieldGroup group in FieldGroups)
                {
                    if (group.Fields != null && group.Fields.Count > 0)
                    {
                        // A field counts as a fault when its Value is non-empty and equals its
                        // DamagesValue exactly, with case taken into account; a field with an
                        // empty Value is never counted.
                        totalCnt += group.Fields.Select(x => (string.IsNullOrEmpty(x.Value) == false && x.DamagesValue == x.Value) ? 1 : 0).Sum(x => x);
                    }
                }

                return totalCnt;
            }
        }
    }
}
