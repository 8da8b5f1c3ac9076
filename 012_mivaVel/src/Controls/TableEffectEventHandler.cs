/*
 * Delegate signature for events that carry TableEffectEventArgs.
 */
using mivaVel.Table;

namespace mivaVel.Controls
{
	public delegate void TableEffectEventHandler(object sender, TableEffectEventArgs e);
}
