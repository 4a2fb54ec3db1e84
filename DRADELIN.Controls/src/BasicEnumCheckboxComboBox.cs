/*
 * Builds a checkbox combo box whose entries come from the enum type T. The constructor rejects
 * non-enum T and stores how to build the presenters, and Init later fills them through that stored
 * action.
 */
using System;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Enums;

namespace DRADELIN.Controls
{
    public class BasicEnumCheckboxComboBox<T> : BasicStructPresenterCheckboxCombobox<T> where T : struct, IConvertible
    {
        protected Action InitAction;

        public BasicEnumCheckboxComboBox( Func<T, string> presenter, string nullValue = null)
        {
            if ( !typeof (T).IsEnum )
            {
                throw new AggregateException( "T" );
            }
            // Building the presenter list is put off until InitAction runs, so the constructor
            // does not fill the items.
            InitAction = () => { Presenters = EnumExtensions.GetStringPresenters( typeof (T), presenter, nullValue, null ); };
        }

        public void Init()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            // DropDownList is applied both before and after the presenters are filled.
            InitAction();
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }
}
