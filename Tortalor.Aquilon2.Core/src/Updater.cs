using System;
using System.Collections.Generic;

namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Хранит данные для обновления значения одного поля
	/// </summary>
	[Serializable]
	public class UpdateFieldInfo
	{
		/// <summary>
		/// Алиас обновляемого поля
		/// </summary>
		public string FieldAlias;

		/// <summary>
		///  Новое значение поля
		/// </summary>
		public object Value;
			
		/// <summary>
		/// Тип обновляемого поля
		/// </summary>
		public DbItemField StandartField = DbItemField.None;
		
		/// <summary>
		/// ID обновляемого поля
		/// </summary>
		public long FieldId = -1;

	    public UpdateFieldInfo()
	    {}

		public UpdateFieldInfo(DbItemField standartField, object value)
		{
			StandartField = standartField;

			Value = value;
		}

		public UpdateFieldInfo(long fieldId, object value)
		{
			FieldId = fieldId;

			Value = value;
		}

		public UpdateFieldInfo(string fieldAlias, object value)
		{
			FieldAlias = fieldAlias;

			Value = value;
		}

		public UpdateFieldInfo Clone()
		{
			// FieldAlias is copied as a new string; Value is shared by reference, so a mutable
			// value stays shared between the original and the clone.
			return new UpdateFieldInfo { FieldAlias = FieldAlias == null ? null : (string)FieldAlias.Clone(), FieldId = FieldId, StandartField = StandartField, Value = Value };
		}
	}

	/// <summary>
	/// Слияние обновляемых полей в один UPDATE-запрос
	/// </summary>
	[Serializable]
	public class Updater
	{
		protected Query _query;

		private List<UpdateFieldInfo> _fieldsInfo = new List<UpdateFieldInfo>();
		
		public Updater(Query query)
		{
			_query = query;
		}


		public List<UpdateFieldInfo> FieldsInfo
		{
			get { return _fieldsInfo; }
			set { _fieldsInfo = value; }
		}

		public List<UpdateFieldInfo> ToFieldsInfo()
		{
			return _fieldsInfo;
		}

		/// <summary>
		/// Обновление значения поля(стандартного)
		/// </summary>
		/// <param name="standartField">Стандартное поле</param>
		/// <param name="value">Новое значение поля</param>
		/// <returns></returns>
		public Updater UpdateField(DbItemField standartField, object value)
		{
			if(standartField == DbItemField.None)
			{
				throw new ArgumentException("Argument 'standartField' can`t be 'None'.");
			}

			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			_fieldsInfo.Add(new UpdateFieldInfo(standartField, value));

			return this;
		}

		/// <summary>
		/// Обновление значения поля
		/// </summary>
		/// <param name="fieldId">ID поля</param>
		/// <param name="value">Новое значение поля</param>
		/// <returns></returns>
		public Updater UpdateField(long fieldId, object value)
		{
			// Zero is accepted; only negative ids are rejected, since -1 is the "not set" marker
			// in UpdateFieldInfo.
			if(0 > fieldId)
			{
				throw new ArgumentException("Argument 'fieldId' can`t be lower than zero.");
			}

			if(null == value)
			{
				throw new ArgumentNullException("value");
			}

			_fieldsInfo.Add(new UpdateFieldInfo(fieldId, value));

			return this;
		}

		/// <summary>
		/// Обновление значения поля
		/// </summary>
		/// <param name="fieldAlias">Алиас поля</param>
		/// <param name="value">Новое значение поля</param>
		/// <returns></returns>
		public Updater UpdateField(string fieldAlias, object value)
		{
			// An empty alias passes this check; only null is rejected.
			if(null == fieldAlias)
			{
				throw new ArgumentNullException("fieldAlias");
			}

			if (null == value)
			{
				throw new ArgumentNullException("value");
			}

			_fieldsInfo.Add(new UpdateFieldInfo(fieldAlias, value));

			return this;
		}

		/// <summary>
		/// Очистка внутреннего списка
		/// </summary>
		/// <returns></returns>
		public Updater Clear()
		{
			// A new list replaces the old one, so a list obtained earlier from FieldsInfo keeps
			// its entries.
			_fieldsInfo = new List<UpdateFieldInfo>();

			return this;
		}

		/// <summary>
		/// Возвращает ссылку на запрос, из которого был вызван этот апдейтер
		/// </summary>
		/// <returns></returns>
		public Query ReturnToQuery()
		{
			return _query;
		}

		/// <summary>
		/// Создает копию этого апдейтера
		/// </summary>
		/// <param name="q">Запрос, который заполняется параметрами</param>		
		/// <returns>Новый заполненный апдейтер</returns>
		public Updater Clone(Query q)
		{
			Updater r = new Updater(q);

			if(null != _fieldsInfo)
			{
				r._fieldsInfo = new List<UpdateFieldInfo>();

				foreach (UpdateFieldInfo info in _fieldsInfo)
				{
					r._fieldsInfo.Add(info.Clone());
				}
			}

			r._query = q;

			return r;
		}
	}
}
