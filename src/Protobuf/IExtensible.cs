/*
 * Lets a message return its extension object, optionally creating it.
 */
namespace ProtoBuf
{
    public interface IExtensible
    {
        IExtension GetExtensionObject(bool createIfMissing);
    }
}
