/*
 * Delegate signature for events that carry ContentProgressEventArgs.
 */
namespace mivaVel.Content
{
    public delegate void ContentProgressEventHandler(object sender, ContentProgressEventArgs e);
}
