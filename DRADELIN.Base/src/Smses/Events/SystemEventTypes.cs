/*
 * None is -1, so the zero default is KassaIncome. The remaining members count up in declaration
 * order, and the comments only group them.
 */
namespace DRADELIN.Base.Smses.Events
{
    public enum SystemEventTypes
    {
        None = -1,

        //Касса

        KassaIncome,

        KassaOutcome,

        //Договора

        CreateDog,

        OpenDog,

        ProlongDog,

        CloseDog,

        //Прочее

        AddClient,

        BlockClient
    }
}
