/*
 * Holds one saved set of module view settings in the ModuleViewSettings table. It records the
 * module and base module it belongs to, the owning user, the ids of the table view and filter
 * settings to apply, and a tab page name. Properties follow the pattern of a default-initialised
 * field, a Changed flag raised by the setter and a TaskProperty attribute; UserId alone is in the
 * Binding group. GetFilter and GetView turn the stored ids into loaded objects through their
 * factories, optionally inside a caller's transaction.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.ModuleViewSettings
{
	public class ModuleViewSettings : VerySmartTask<long>
	{
		public const string TableName = "ModuleViewSettings";

		#region loading

		/// <summary>
		/// Получить имя таблицы в БД, в которой храняться данные сущности, соответствующей экземпляру данного класса
		/// </summary>
		protected override string GetTableName()
		{
			return TableName;
		}

		#endregion

		#region ModuleId

		public bool ModuleIdChanged { get; set; }

		private string _moduleId = ModuleIdDefaultValue;
		/// <summary>
		/// Идентификатор модуля
		/// </summary>
		[TaskProperty(IsChangedName = "ModuleIdChanged", DefaultValue = ModuleIdDefaultValue, PropertyGroup = CorePg)]
		public string ModuleId
		{
			get
			{
				return _moduleId;
			}
			set
			{
				_moduleId = value;
				ModuleIdChanged = true;
			}
		}

		private const string ModuleIdDefaultValue = "";


		#endregion

		#region BaseModuleId

		public bool BaseModuleIdChanged { get; set; }

		private string _baseModuleId = BaseModuleIdDefaultValue;
		/// <summary>
		/// Базовый модуль, из которого был создан модуль с его настройками
		/// </summary>
		[TaskProperty(IsChangedName = "BaseModuleIdChanged", DefaultValue = BaseModuleIdDefaultValue, PropertyGroup = CorePg)]
		public string BaseModuleId
		{
			get
			{
				return _baseModuleId;
			}
			set
			{
				_baseModuleId = value;
				BaseModuleIdChanged = true;
			}
		}

		private const string BaseModuleIdDefaultValue = "";


		#endregion

		#region UserId

		public bool UserIdChanged { get; set; }

        private long _userId = UserIdDefaultValue;
		/// <summary>
		/// Идентификатор пользователя
		/// </summary>
		[TaskProperty(IsChangedName = "UserIdChanged", DefaultValue = UserIdDefaultValue, PropertyGroup = BindingPg)]
		public long UserId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
				UserIdChanged = true;
			}
		}

        private const long UserIdDefaultValue = 0;

		#endregion

		#region ViewId

		public bool ViewIdChanged { get; set; }

		private long _viewId = ViewIdDefaultValue;
		/// <summary>
		/// Идентификатор настроек вида
		/// </summary>
		[TaskProperty(IsChangedName = "ViewIdChanged", DefaultValue = ViewIdDefaultValue, PropertyGroup = CorePg)]
		public long ViewId
		{
			get
			{
				return _viewId;
			}
			set
			{
				_viewId = value;
				ViewIdChanged = true;
			}
		}

		private const long ViewIdDefaultValue = 0;

		#endregion

		#region FilterId

		public bool FilterIdChanged { get; set; }

		private long _filterId = FilterIdDefaultValue;
		/// <summary>
		/// Идентификатор настроек фильтра
		/// </summary>
		[TaskProperty(IsChangedName = "FilterIdChanged", DefaultValue = FilterIdDefaultValue, PropertyGroup = CorePg)]
		public long FilterId
		{
			get
			{
				return _filterId;
			}
			set
			{
				_filterId = value;
				FilterIdChanged = true;
			}
		}

		private const long FilterIdDefaultValue = 0;

		#endregion

		#region TabPageName

		public bool TabPageNameChanged { get; set; }

		/// <summary>
		/// The field is named _tabPageNameName but backs TabPageName; the attribute refers to the
		/// property and its flag, not to the field.
		/// </summary>
		private string _tabPageNameName = TabPageNameDefaultValue;
		/// <summary>
		/// Идентификатор вкладки
		/// </summary>
		[TaskProperty(IsChangedName = "TabPageNameChanged", DefaultValue = TabPageNameDefaultValue, PropertyGroup = CorePg)]
		public string TabPageName
		{
			get
			{
				return _tabPageNameName;
			}
			set
			{
				_tabPageNameName = value;
				TabPageNameChanged = true;
			}
		}

		private const string TabPageNameDefaultValue = "";

		#endregion

		#region implementation

		/// <summary>
		/// Returns null without a database call when FilterId is zero or negative, zero being its
		/// default. Otherwise it loads the filter by id, inside the given transaction when one is
		/// passed.
		/// </summary>
		public ModuleFilter.ModuleFilter GetFilter(IDbTransaction tran = null)
		{
			if (FilterId <= 0)
			{
				return null;
			}

			var factory = new ModuleFilter.ModuleFilterFactory();
			return factory.GetById(FilterId, tran);
		}

		/// <summary>
		/// Same rule for the view: a non-positive ViewId yields null, and a positive one is loaded
		/// through TableViewSettingsFactory.
		/// </summary>
		public TableViewSettings.TableViewSettings GetView(IDbTransaction tran = null)
		{
			if (ViewId <= 0)
			{
				return null;
			}

			var factory = new TableViewSettingsFactory();
			return factory.GetById(ViewId, tran);
		}

		/// <summary>
		/// Group names for TaskProperty; only UserId uses Binding.
		/// </summary>
		private const string BindingPg = "Binding";
		private const string CorePg = "Core";

		#endregion
	}
}
