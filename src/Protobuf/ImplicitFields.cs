/*
 * Selects none, all public members, or all fields for implicit serialization.
 */
namespace ProtoBuf
{
    public enum ImplicitFields
    {
        None,
        AllPublic,
        AllFields
    }
}
