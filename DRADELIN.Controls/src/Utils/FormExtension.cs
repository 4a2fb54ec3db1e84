/*
 * Yields a form and then its owners in turn, nearest first, and stops at the first form that has
 * no Owner.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRADELIN.Controls.Utils
{
    public static class FormExtension
    {
        public static IEnumerable<Form> GetOwners(this Form instance)
        {
            var temp = instance;
            while (temp != null)
            {
                yield return temp;
                temp = temp.Owner;
            }
        }
    }
}
