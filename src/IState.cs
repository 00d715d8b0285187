/*
 * Describes a step with int-returning Enter, Next, Back, Cancel, a CanNext check and its view.
 */
using System.Windows.Controls;

namespace Cyrofen.GoldenGate.Share.Email
{
    public interface IState
    {
        int Enter();
        int Next();
        int Back();
        int Cancel();
        bool CanNext();

        UserControl GetStateView();
    }

}
