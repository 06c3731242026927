/*
 * Delegate signature for events that carry TypeFormatEventArgs from the type model.
 */
namespace ProtoBuf.Meta
{
    public delegate void TypeFormatEventHandler(object sender, TypeFormatEventArgs args);
}
