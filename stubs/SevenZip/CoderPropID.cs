// Stand-in for the LZMA SDK's coder property ids, which the vendored interfaces in src/SevenZip name.
// No package serves the SDK; nothing in the game uses it.
namespace SevenZip
{
    // The interfaces only pass arrays of it along; no value is named.
    public enum CoderPropID { }
}
