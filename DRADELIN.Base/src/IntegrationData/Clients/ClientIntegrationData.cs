using System.Collections.Generic;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.IntegrationData.Clients
{
    /// <summary>
    /// Данные для интеграции с другой системой для клиентов
    /// </summary>
    public class ClientIntegrationData : VerySmartTask<long>
    {

        /// <summary>
        /// Also used by the items factory as its table name, so both always point to the same
        /// table.
        /// </summary>
        public const string TableName = "ClientIntegrationData";

        /// <summary>
        /// Имя страндартной группы: Ядро
        /// </summary>
        private const string CorePg = "Core";

        /// <summary>
        /// Имя страндартной группы: Привязка
        /// </summary>
        private const string BindingPg = "Binding";



        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Lists every property group; each TaskProperty below names one of these groups.
        /// </summary>
        public override IEnumerable<string> AllPropertyGroups()
        {
            yield return CorePg;
            yield return BindingPg;
            yield break;
        }

       


        /// <summary>
        /// Флаг изменения свойства "WebUiIntegrationCode" (Код в системе)
        /// </summary>
        public bool WebUiIntegrationCodeChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Код в системе
        /// </summary>
        private string _webUiIntegrationCode = WebUiIntegrationCodeDefaultValue;

        /// <summary>
        /// Значение по умолчанию свойства "WebUiIntegrationCode" (Код в системе)
        /// </summary>
        private const string WebUiIntegrationCodeDefaultValue = "";

        /// <summary>
        /// Код в системе
        /// </summary>
        [TaskProperty(IsChangedName = "WebUiIntegrationCodeChanged", DefaultValue = ClientIntegrationData.WebUiIntegrationCodeDefaultValue, PropertyGroup = ClientIntegrationData.CorePg)]
        public string WebUiIntegrationCode
        {
            get { return this._webUiIntegrationCode; }
            // Any assignment, even of the same value, marks the property as changed.
            set
            {
                this._webUiIntegrationCode = value;
                this.WebUiIntegrationCodeChanged = true;
            }
        }



        /// <summary>
        /// Флаг изменения свойства "ClientId" (Код клиента)
        /// </summary>
        public bool ClientIdChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Код клиента
        /// </summary>
        private long _clientId = ClientIdDefaultValue;

        /// <summary>
        /// Значение по умолчанию свойства "ClientId" (Код клиента)
        /// </summary>
        private const long ClientIdDefaultValue = -1L;

        /// <summary>
        /// Код клиента
        /// </summary>
        [TaskProperty(IsChangedName = "ClientIdChanged", DefaultValue = ClientIntegrationData.ClientIdDefaultValue, PropertyGroup = ClientIntegrationData.BindingPg)]
        public long ClientId
        {
            get { return this._clientId; }
            set
            {
                this._clientId = value;
                this.ClientIdChanged = true;
            }
        }

    }
}
