/*
 * Narrows the presenter checkbox combo box to nullable items of a value type T.
 */
namespace DRADELIN.Controls
{
    public class BasicStructPresenterCheckboxCombobox<T> : BasicViewPresenterCheckboxCombobox<T?> where T : struct
    {
    }
}
