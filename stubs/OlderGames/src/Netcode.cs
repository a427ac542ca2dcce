// Stand-in for Unity.Netcode, not the package: the buffer reader Patch/NetworkPatcher.cs takes.
namespace Unity.Netcode
{
    public struct FastBufferReader
    {
    }
}
