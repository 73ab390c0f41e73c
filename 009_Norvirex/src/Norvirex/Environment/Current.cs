using Norvirex.IO;

namespace Norvirex.Environment
{
    /// <summary>
    /// The platform services the library uses: file system and network clients.
    /// </summary>
    public static partial class Current
    {
        public static BrFileSystem FileSystem { get; } = new BrFileSystem();

        public static IBrNetworkClientFactory NetworkClientFactory { get; } = new BrNetworkClientFactory();
    }
}
