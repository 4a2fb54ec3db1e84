using System;
using System.Collections.Generic;
using LANBEREX.Fields;
using DRADELIN.ARP.InterOp;

namespace LANBEREX.Shared
{
    /// <summary>
    /// Шаг основных характеристик
    /// </summary>
    public class Step_Base : Step
    {
        /// <summary>
        /// Идентификатор в базе данных (в данном случае, номер документа)
        /// </summary>
        public string VIN = "";

        /// <summary>
        /// Гос. номер
        /// </summary>
        public string GosNumber = "";

        /// <summary>
        /// Цвет
        /// </summary>
        public string Color = "";

        /// <summary>
        /// Наименование кузова
        /// </summary>
        public string BodyType = "";

        /// <summary>
        /// Пробег
        /// </summary>
        public int Mileage = 0;

        /// <summary>
        /// Тип пробега
        /// </summary>
        public string MileageType = "км";

        /// <summary>
        /// Версия базы Аудатекс
        /// </summary>
        public string DbVersion = "0";

        /// <summary>
        /// Марка автомобиля
        /// </summary>
        public XMarka Brand;

        /// <summary>
        /// Модель автомобиля
        /// </summary>
        public XModel Model;

        /// <summary>
        /// Год автомобиля
        /// </summary>
        public int Year;

        /// <summary>
        /// Модификация (тип двигателя, кузова и т.д.)
        /// </summary>
        public XModification Modification;

        /// <summary>
        /// Комплектация
        /// </summary>
        public string Complectation = "";

        /// <summary>
        /// Дополнительное оборудование
        /// </summary>
        public FieldGroup ExtraOptions;

        /// <summary>
        /// Коллекция документов
        /// </summary>
        public Dictionary<string, Document> Documents;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Step_Base()
        {
            // The constructor reassigns every field initializer, so the initial values are defined
            // in two places and must be kept in step when either one changes.
            VIN = "";
            GosNumber = "";
            Color = "";
            BodyType = "";
            MileageType = "км";
            DbVersion = "0";
            // Brand, Model and Modification start as objects with an empty title and an all-zero
            // Guid id instead of null, so code reading .title never meets null on a fresh step.
            Brand = new XMarka() { title = "", id = Guid.Empty.ToString() };
            Model = new XModel() { title = "", id = Guid.Empty.ToString() };
            Modification = new XModification() { title = "", id = Guid.Empty.ToString() };
            Complectation = "";
            // ExtraOptions and Documents are created here because they have no field initializer
            // and would otherwise be null.
            ExtraOptions = new FieldGroup();
            Documents = new Dictionary<string, Document>();

            // Step numbers run 0 to 3 across Step_Base, Step_Body, Step_Salon and Step_Result; the
            // -1 from Step marks a step that never set its own number.
            StepNumber = 0;
            StepTitle = "Основные характеристики";
        }

        /// <summary>
        /// Авто, составленное из марки, модели и года выпуска
        /// </summary>
        public string AutoString
        {
            get
            {
                string txt = "";
                // Each part is added only when present, and a space is inserted only after
                // non-empty text, so missing pieces leave no stray spaces. Example: no brand,
                // model "Focus", year 2012 gives "Focus 2012"; all missing gives "".
                if (Brand != null && Brand.IsEmpty == false)
                {
                    txt = Brand.title;
                }

                if (Model != null && Model.IsEmpty == false)
                {
                    if (string.IsNullOrEmpty(txt) == false)
                    {
                        txt += " ";
                    }

                    txt += Model.title;
                }

                // A Year of 0 or less is treated as unset and left out of the string.
                if (Year > 0)
                {
                    if (string.IsNullOrEmpty(txt) == false)
                    {
                        txt += " ";
                    }

                    txt += Year;
                }

                return txt;
            }
        }
    }
}
