/*
 * Declares an internal class UIList that has only an empty public constructor and no state.
 */
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment
{
    class UIList
    {
        public UIList()
        {

        }
    }
}
