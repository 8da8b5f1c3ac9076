using mivaVel.Input;

namespace mivaVel.Table
{
    /// <summary>
    /// Keeps the real mouse out of a test play-back: while recorded touches are played, the mouse
    /// no longer emulates touches, so only the recording drives the program.
    /// </summary>
    internal static class TableMouseFilter
    {
        public static void Initialize()
        {
            if (TableManager.TableTestState == TableManager.TestState.Play || TableManager.TableTestState == TableManager.TestState.Update)
            {
                TouchInputManager.IsMouseTouchEmulationEnabled = false;
            }
        }
    }
}
