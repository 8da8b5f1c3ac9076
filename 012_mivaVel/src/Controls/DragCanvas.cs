/*
 * Canvas subclass whose only member is a parameterless constructor calling the base constructor.
 */
using System.Windows;
using System.Windows.Controls;
using mivaVel.Input;

namespace mivaVel.Controls
{
    public class DragCanvas : Canvas
    {
        #region Constructors

        public DragCanvas()
            : base()
        {
        }
        #endregion
    }
}
