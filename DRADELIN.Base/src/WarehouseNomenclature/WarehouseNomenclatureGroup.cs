using OBBELOR.Libs.Services.Tasks;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WarehouseNomenclature
{
    /// <summary>
    /// Item group: holds the name template, field bindings, required-field flags and the
    /// allowed-character rule its items follow.
    /// </summary>
    public class WarehouseNomenclatureGroup : WarehouseNomenclatureHolder
    {
        #region Properties
        /// <summary>
        /// Поле с которым связывается значение артикула при его автогенерации
        /// </summary>
        public string BindingVendorCodeWithField { get; set; } = "";

        /// <summary>
        /// Поле с которым связывается значение наименования при его автогенерации
        /// </summary>
        public string BindingGroupTitleWithField { get; set; } = "";

        /// <summary>
        /// Номенклатура автогенерируется по шаблону (напр. %Артикул% Бренд: %Доп поле1%)
        /// </summary>
        public string BindingAutoGenNomTitle { get; set; } = "";

        #region Доп свойства с расширенным функционалом - группы
        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName1 { get { return AddValue1; } set { AddValue1 = value; } }

        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName2 { get { return AddValue2; } set { AddValue2 = value; } }

        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName3 { get { return AddValue3;} set { AddValue3 = value; } }

        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName4 { get { return AddValue4; } set { AddValue4 = value; } }

        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName5 { get { return AddValue5; } set { AddValue5 = value; } }

        /// <summary>
        /// название поля для номенклатуры
        /// </summary>
        public string AddFieldName6 { get { return AddValue6; } set { AddValue6 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName1 { get { return IsRequiredAddValue1; } set { IsRequiredAddValue1 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName2 { get { return IsRequiredAddValue2; } set { IsRequiredAddValue2 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName3 { get { return IsRequiredAddValue3; } set { IsRequiredAddValue3 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName4 { get { return IsRequiredAddValue4; } set { IsRequiredAddValue4 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName5 { get { return IsRequiredAddValue5; } set { IsRequiredAddValue5 = value; } }

        /// <summary>
        /// При сохранении будет проверяться на заполненность, если не заполнено, то будет выдана ошибка
        /// </summary>
        public bool IsRequiredAddFieldName6 { get { return IsRequiredAddValue6; } set { IsRequiredAddValue6 = value; } }

        /// <summary>
        /// Индек допустимых символов в поле 'Артикул' номенклатуры
        /// 0 - a - z A - Z а - я А - Я 0 - 9 -
        /// 1 - a - z A - Z а - я А - Я 0 - 9
        /// 2 - 0 - 9
        /// 3 - a - z A - Z а - я А - Я
        /// </summary>
        public long IndexAllowedCharacter { get; set; }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Группа номенклатуры
        /// </summary>
        public WarehouseNomenclatureGroup()
        {
        }

        /// <summary>
        /// Группа номенклатуры
        /// </summary>
        public WarehouseNomenclatureGroup(long id)
            : base(id)
        {
        }

        /// <summary> 
        /// Construct object from database 
        /// </summary> 
        /// <param name="id">Object ID</param> 
        public WarehouseNomenclatureGroup(long id, IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        /// <summary>
        /// Группа номенклатуры
        /// </summary>
        public WarehouseNomenclatureGroup(Task task)
            : base(task)
        {
        }

        #endregion

        #region Properties
        public override BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.WarehouseNomenclatureGroup; }
        }
        #endregion

        #region DataBaseUtilities
        protected override void LoadAdditionalFields(System.Data.SqlClient.SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            // DBNull reads become empty strings, keeping the empty default for missing bindings.
            BindingVendorCodeWithField = reader["BindingVendorCodeWithField"].ToString();
            BindingGroupTitleWithField = reader["BindingGroupTitleWithField"].ToString();
            BindingAutoGenNomTitle = reader["BindingAutoGenNomTitle"].ToString();
            // Convert.ToInt64 throws on DBNull, so the column must be non-null.
            IndexAllowedCharacter = System.Convert.ToInt64(reader["IndexAllowedCharacter"]);
        }

        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            // Insert and update bind the same four parameters; both lists must match the stored
            // columns.
            cmd.Parameters.AddWithValue("@BindingVendorCodeWithField", BindingVendorCodeWithField);
            cmd.Parameters.AddWithValue("@BindingGroupTitleWithField", BindingGroupTitleWithField);
            cmd.Parameters.AddWithValue("@BindingAutoGenNomTitle", BindingAutoGenNomTitle);
            cmd.Parameters.AddWithValue("@IndexAllowedCharacter", IndexAllowedCharacter);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@BindingVendorCodeWithField", BindingVendorCodeWithField);
            cmd.Parameters.AddWithValue("@BindingGroupTitleWithField", BindingGroupTitleWithField);
            cmd.Parameters.AddWithValue("@BindingAutoGenNomTitle", BindingAutoGenNomTitle);
            cmd.Parameters.AddWithValue("@IndexAllowedCharacter", IndexAllowedCharacter);
        }
        #endregion
    }
}
