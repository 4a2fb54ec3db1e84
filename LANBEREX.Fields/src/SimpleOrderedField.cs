/*
 * Minimal ordered entry pairing a title with a group state.
 */
namespace LANBEREX.Fields
{
    public class SimpleOrderedField
    {
        public int Order;
        public FieldGroupStates State;
        public string Title = "";
    }
}
