/*
 * Delegate signature for events that carry LockContentedEventArgs from the type model.
 */
namespace ProtoBuf.Meta
{
    public delegate void LockContentedEventHandler(object sender, LockContentedEventArgs args);
}
