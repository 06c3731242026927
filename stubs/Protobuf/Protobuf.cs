// Stand-in for the parts of protobuf-net that the vendored fragments in src/Protobuf name but do not hold.
// The NuGet package protobuf-net 2.4.4 cannot serve them: IProtoSerializer is internal there and
// TypeModel.CallbackType protected internal (CS0122), and its public types would stand twice beside the
// vendored files. Names only: nothing in the game uses protobuf.
using System;

namespace ProtoBuf
{
    public sealed class ProtoReader { }
    public sealed class SerializationContext { }
}

namespace ProtoBuf.Serializers
{
    public interface IProtoSerializer { }
}

namespace ProtoBuf.Meta
{
    public abstract class TypeModel
    {
        public enum CallbackType { }
    }

    public class TypeFormatEventArgs : EventArgs { }
    public sealed class LockContentedEventArgs : EventArgs { }
}
