using System.Data.SqlClient;
using LANBEREX.Fields;
using static LANBEREX.InterOp.Api;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Акт осмотра
    /// </summary>
    public class BaseDocsAct : JsonObject
    {
        /// <summary>
        /// Состояние предупреждения объекта
        /// </summary>
        public override ObjectWarningState WarningState
        {
            // A missing act is reported as an error, which ties the warning state to IsEmpty.
            get { return ActInfo != null ? ObjectWarningState.Normal : ObjectWarningState.Danger; }
        }

        /// <summary>
        /// Описание класса
        /// </summary>
        public override string ClassDescription
        {
            get { return "Акт осмотра"; }
        }

        /// <summary>
        /// Краткая запись значения (если есть)
        /// </summary>
        public override string ShortValue
        {
            // Yields an empty string when there is no act, so it never shows a placeholder.
            get { return ActInfo != null ? ActInfo.CreationTime + ", " + ActInfo.AutoString : ""; }
        }

        /// <summary>
        /// Объект пустой
        /// </summary>
        public override bool IsEmpty
        {
            get { return ActInfo == null; }
        }

        /// <summary>
        /// Объект заполнен и корректен
        /// </summary>
        public override bool IsValid
        {
            // Valid, complete and non-empty all reduce to whether an act is attached.
            get { return ActInfo != null; }
        }

        /// <summary>
        /// Объект полностью заполнен
        /// </summary>
        public override bool IsFullyCompleted
        {
            get { return ActInfo != null; }
        }

        public ActInfo ActInfo { get; set; }

        /// <summary>
        /// Очистить значения объекта
        /// </summary> 
        public override void Clear()
        {
            ActInfo = null;
        }

        public override FieldGroup GetFieldsValues()
        {
            // Returns an empty group, not null, because the act has no editable fields.
            return new FieldGroup();
        }

        /// <summary>
        /// Стирание данных объекта
        /// </summary> 
        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override void SetFieldsValues(FieldGroup group)
        {
        }
    }
}
