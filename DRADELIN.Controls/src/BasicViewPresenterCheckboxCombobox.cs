/*
 * A checkable combo box whose entries of type StringPresenter<T> can be replaced and then read
 * back as the checked presenters or their values. It can also be checked by presenter, by position
 * or by value. Replacing swaps only the presenter entries and leaves any other items in place.
 * Each selection setter walks every entry in CheckBoxItems and sets its Checked flag, so entries
 * outside the given set become unchecked.
 */
using PresentationControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.ViewHelpers;

// ReSharper disable once CheckNamespace
namespace DRADELIN.Controls
{
	public class BasicViewPresenterCheckboxCombobox<T> : CheckBoxComboBox
	{
		public BasicViewPresenterCheckboxCombobox()
		{
			DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<StringPresenter<T>> Presenters
		{
			get { return Items.OfType<StringPresenter<T>>(); }
			set
			{
				if (Items.Count > 2)
				{
					throw new NotSupportedException("internal error");
				}

				// The presenters are copied to a list first because removing entries from Items
				// while enumerating Items directly would break the enumeration.
				foreach (var presenter in Presenters.ToList())
				{
					Items.Remove(presenter);
				}

				// A null value leaves only the non-presenter items in the list.
				Items.AddRange(value?.OfType<object>().ToArray() ?? new object[] { });
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<StringPresenter<T>> SelectedPresenters
		{
			get
			{
				return CheckBoxItems.Where(i => i.Checked).Select(i => i.ComboBoxItem)
					.OfType<StringPresenter<T>>().NotNull();
			}
			set
			{
				var items = (value != null ? value.ToList() : null) ?? new List<StringPresenter<T>>();
				foreach (var i in CheckBoxItems)
				{
					var p = i.ComboBoxItem as StringPresenter<T>;
					// Matching uses Comparer, or default equality when Comparer is null. This
					// matters for SelectedItemValues, whose presenters are new objects with empty
					// text.
					i.Checked = p != null && items.Contains(p, Comparer);
				}
			}
		}

		public List<long> SelectedIndexes
		{
			set
			{
				// The index counts only presenter entries. For example, with one other item first,
				// index 0 still means the first presenter.
				var index = 0;
				foreach (var i in CheckBoxItems)
				{
					if (i.ComboBoxItem is StringPresenter<T>)
					{
						i.Checked = value.Contains(index);
						index++;
					}
				}
			}
		}

		public IEnumerable<T> SelectedItemValues
		{
			get
			{
				return this.SelectedPresenters?.NotNull()?.Select(p => p.Value) ?? Enumerable.Empty<T>();
			}
			set
			{
				this.SelectedPresenters =
					value?.Select(i => new StringPresenter<T>(i, "")) ?? Enumerable.Empty<StringPresenter<T>>();
			}
		}

		protected virtual IEqualityComparer<StringPresenter<T>> Comparer { get; set; }
	}

}
