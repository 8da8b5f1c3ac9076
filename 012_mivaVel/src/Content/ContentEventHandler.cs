/*
 * Delegate signature for events that carry ContentEventArgs.
 */
namespace mivaVel.Content
{
    public delegate void ContentEventHandler(object sender, ContentEventArgs e);
}
