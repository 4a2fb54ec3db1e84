/*
 * Declares blur and unblur calls plus an IsBlured flag for a form's back screen.
 */
namespace DRADELIN.Controls.Interfaces
{
    public interface IBlurForm
    {
        void BlurBackScreen();

        void UnBlurBackScreen();
        bool IsBlured { get; }
    }
}
