namespace mivaVel.Input.DragAndDrop
{
    /// <summary>
    /// The interface implemented by UI component which wants to customize or add effect on drag and drop.
    /// </summary>
    public interface IIndicatorSupport
    {
        /// <summary>
        /// Sets the indicator mode.
        /// </summary>
        /// <value>
        /// The indicator mode.
        /// </value>
        DragAndDropData.IndicatorMode Indicator { set; }
    }
}
