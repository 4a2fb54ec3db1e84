/*
 * Describes one persisted block of a module layout, stored in the ModuleBlock table, with its
 * title, owning module id, linked view and filter settings ids, sort position and orientation.
 * Each property pairs a backing field that starts at a declared default with a public Changed flag
 * raised by its setter. The TaskProperty attribute names that flag, the default and the property
 * group for the VerySmartTask base.
 */
using Tortalor.Aquilon2.Core;
using System;
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.ModuleBlocks
{
	public class ModuleBlock : VerySmartTask<long>
	{
		/// <summary>
		/// Public constant so the table name is available without an instance; GetTableName returns
		/// it.
		/// </summary>
		public const string TableName = "ModuleBlock";

		#region loading

		/// <summary>
		/// Получить имя таблицы в БД, в которой храняться данные сущности, соответствующей экземпляру данного класса
		/// </summary>
		protected override string GetTableName()
		{
			return TableName;
		}

		#endregion

		#region BlockTitle

		public bool BlockTitleChanged { get; set; }

		private string _blockTitle = BlockTitleDefaultValue;
		/// <summary>
		/// Заголовок блока
		/// </summary>
		[TaskProperty(IsChangedName = "BlockTitleChanged", DefaultValue = BlockTitleDefaultValue, PropertyGroup = CorePg)]
		public string BlockTitle
		{
			get
			{
				return _blockTitle;
			}
			set
			{
				_blockTitle = value;
				// The flag is raised on every assignment, even when the new value equals the old
				// one.
				BlockTitleChanged = true;
			}
		}

		private const string BlockTitleDefaultValue = "";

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

		#region Index

		public bool IndexChanged { get; set; }

		private long _index = IndexDefaultValue;
		/// <summary>
		/// Индекс для сортировки блоков
		/// </summary>
		[TaskProperty(IsChangedName = "IndexChanged", DefaultValue = IndexDefaultValue, PropertyGroup = CorePg)]
		public long SortIndex
		{
			get
			{
				return _index;
			}
			set
			{
				_index = value;
				IndexChanged = true;
			}
		}

		private const long IndexDefaultValue = 0;

		#endregion

		#region IsVertical

		public bool IsVerticalChanged { get; set; }

		private bool _isVertical = IsVerticalDefaultValue;
		/// <summary>
		/// Вертикальный ли блок
		/// </summary>
		[TaskProperty(IsChangedName = "IsVerticalChanged", DefaultValue = IsVerticalDefaultValue, PropertyGroup = CorePg)]
		public bool IsVertical
		{
			get
			{
				return _isVertical;
			}
			set
			{
				_isVertical = value;
				IsVerticalChanged = true;
			}
		}

		private const bool IsVerticalDefaultValue = false;

		#endregion

		/// <summary>
		/// Group names passed to TaskProperty; every property in this class is placed in the Core
		/// group.
		/// </summary>
		private const string BindingPg = "Binding";
		private const string CorePg = "Core";
	}
}
