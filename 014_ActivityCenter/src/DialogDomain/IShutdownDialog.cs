/*
 * Contract for a shutdown dialog that receives remaining seconds and exposes its DialogBase.
 */
using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    public interface IShutdownDialog
    {
        void UpdateShutdownTimer(int seconds_remaining);

        DialogBase Dialog { get; }
    }
}
