/*
 * Lists the encodings protobuf-net can apply to a serialized member.
 */
namespace ProtoBuf
{
    public enum DataFormat
    {
        Default,
        ZigZag,
        TwosComplement,
        FixedSize,
        Group
    }
}
