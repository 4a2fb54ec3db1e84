/*
 * Adds an "any" choice to a checkbox combo box, using the entry at index 1 when its value is null.
 * Setting Items builds the presenters and caches their checkbox entries. Each check change
 * rebuilds CurrentSelectedItems and then raises SelectedItemsChanged. Checking "any" clears the
 * other entries. Checking a real entry unchecks "any", and unchecking every entry checks "any"
 * again. _reactionOnChangeSelectionEnabled mutes the handler while it changes check boxes itself,
 * so those changes do not re-enter it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRADELIN.Base.Common.Utils.ViewHelpers;

namespace DRADELIN.Controls
{
    public class BasicViewPresenterCheckboxComboboxWithAny<T> : BasicViewPresenterCheckboxCombobox<T>
    {
        /// <summary>
        /// True while "any" is the current choice; the handler reads it to tell a new "any" click
        /// from one already handled.
        /// </summary>
        protected bool _isAnyFlag = false;

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public List<T> CurrentSelectedItems { get; set; } = new List<T>();

        public event Action SelectedItemsChanged;
        protected bool _reactionOnChangeSelectionEnabled = true;
        /// <summary>
        /// The cache stays empty until Items is set, so the loops in the handler skip everything
        /// before then.
        /// </summary>
        protected List<PresentationControls.CheckBoxComboBoxItem> _checkBoxItems = new List<PresentationControls.CheckBoxComboBoxItem>();

        public List<Tuple<T, string>> Items
        {
            set
            {
                Presenters = StringPresentersHelper.CreateStringPresenters( value );
                _checkBoxItems =
                    CheckBoxItems.Where( chbi => chbi.ComboBoxItem.GetType() == typeof ( StringPresenter<T> ) ).ToList();
            }
        }

        public BasicViewPresenterCheckboxComboboxWithAny()
        {
            CheckBoxCheckedChanged += OnCheckBoxCheckedChanged2;
        }

        public virtual void Reset()
        {
            ClearSelection();
            // Checks the entry that the handler treats as "any" when its value is null.
            CheckBoxItems[1].Checked = true;
        }

        protected void OnCheckBoxCheckedChanged2(object sender, EventArgs eventArgs)
        {
            if ( !_reactionOnChangeSelectionEnabled )
            {
                return;
            }

            if ( CurrentSelectedItems == null )
            {
                CurrentSelectedItems = new List<T>();
            }

            CurrentSelectedItems.Clear();

            if ( CheckBoxItems.Count > 0 )
            {
                // This branch runs only on the click that newly selects "any";
                // CurrentSelectedItems stays empty, as cleared above.
                if ( !_isAnyFlag && CheckBoxItems[1].Checked && ( ( StringPresenter<T> )CheckBoxItems[1].ComboBoxItem ).Value == null )
                {
                    _isAnyFlag = true;
                    _reactionOnChangeSelectionEnabled = false;
                    _checkBoxItems.Where( i => ( ( StringPresenter<T> )i.ComboBoxItem ).Value != null ).ToList().ForEach( i => i.Checked = false );
                    _reactionOnChangeSelectionEnabled = true;
                }
                else
                {
                    // Example: with "any" set and two real entries checked, the list gets both
                    // values, the flag becomes false and "any" is unchecked.
                    CurrentSelectedItems =
                        _checkBoxItems.Where( i => i.Checked && ( ( StringPresenter<T> )i.ComboBoxItem ).Value != null ).Select( i => ( ( StringPresenter<T> )i.ComboBoxItem ).Value ).ToList() ?? new List<T>();

                    // An empty list means "any": if the user unchecks the last real entry, or
                    // unchecks "any" itself, the flag becomes true and "any" is checked again.
                    _isAnyFlag = CurrentSelectedItems.Count == 0;

                    _reactionOnChangeSelectionEnabled = false;
                    CheckBoxItems[1].Checked = _isAnyFlag;
                    _reactionOnChangeSelectionEnabled = true;
                }
            }

            if ( SelectedItemsChanged != null )
            {
                SelectedItemsChanged();
            }
        }
    }
}
