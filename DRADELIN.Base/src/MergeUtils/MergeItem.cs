/*
 * Holds one mergeable pair of Source and Target values of type T, plus flags for a missing side,
 * readonly and checked state, and a display name. ToDto turns both values into JSON with the
 * shared date settings and adds their display strings. FromDto rebuilds the values from that JSON
 * using ObjectType.
 */
namespace DRADELIN.Base.MergeUtils
{
	using global::System;
	using global::System.Collections.Generic;
	using DRADELIN.Base.Classes;
	using Newtonsoft.Json;

	public class MergeItem<T> : IMergeItem
	{
		public MergeItem()
		{
		}

		/// <summary>
		/// This constructor leaves both NotExists flags false.
		/// </summary>
		public MergeItem(bool @readonly, bool @checked, string name, T source, T target)
		{
			this.Readonly = @readonly;
			this.Checked = @checked;
			this.Name = name;
			this.Source = source;
			this.Target = target;
		}

		public bool NotExistsSource { get; set; }
		public bool NotExistsTarget { get; set; }
		public bool Readonly { get; set; }
		public bool Checked { get; set; }
		public string Name { get; set; }

		object IMergeItem.Source
		{
			get => this.Source;
			// The set casts from object, so assigning a value of a different type throws
			// InvalidCastException.
			set => this.Source = (T)value;
		}

		object IMergeItem.Target
		{
			get => this.Target;
			set => this.Target = (T)value;
		}

		public T Source { get; set; }

		public T Target { get; set; }

		public MergeItemDto ToDto()
		{
			return new MergeItemDto
			{
				NotExistsSource = this.NotExistsSource,
				NotExistsTarget = this.NotExistsTarget,
				Readonly = this.Readonly,
				Checked = this.Checked,
				Name = this.Name,
				ObjectType = typeof(T),
				DisplaySource = MergeItemStringPresentersFactory.Instance.GetStringRepresentation(this.Source),
				Source = JsonConvert.SerializeObject(this.Source, Config.JsonDateFormatSettings),
				DisplayTarget = MergeItemStringPresentersFactory.Instance.GetStringRepresentation(this.Target),
				Target = JsonConvert.SerializeObject(this.Target, Config.JsonDateFormatSettings)
			};
		}

		/// <summary>
		/// The result is a MergeItem&lt;object&gt; whose values carry the runtime type named by
		/// ObjectType. The DTO's display strings are not used.
		/// </summary>
		public static IMergeItem FromDto(MergeItemDto dto)
		{
			var source = JsonConvert.DeserializeObject(dto.Source, dto.ObjectType, Config.JsonDateFormatSettings);
			var target = JsonConvert.DeserializeObject(dto.Target, dto.ObjectType, Config.JsonDateFormatSettings);

			return new MergeItem<object>
			{
				NotExistsSource = dto.NotExistsSource,
				NotExistsTarget = dto.NotExistsTarget,
				Readonly = dto.Readonly,
				Checked = dto.Checked,
				Name = dto.Name,
				Source = source,
				Target = target
			};
		}
	}
}
