/*
 * Hands out one browser ID per user: the lazily created singleton reads it once from bid.txt in
 * the local root folder and caches it, first writing a new GUID there when the file is missing or
 * blank.
 */
using System;
using System.IO;

namespace EasySetup.Core.BidServer
{
    /// <summary>
    /// The browser ID (BID) of this PC's user: made once and kept in the local application folder.
    /// </summary>
    public class BidManagementService
    {
        private const string BID_FILE_NAME = "bid.txt";
        private static BidManagementService instance;
        private string bid;

        public static BidManagementService Instance => instance ?? (instance = new BidManagementService());

        private BidManagementService()
        {
        }

        public string BID => bid ?? (bid = LoadOrCreate());

        private static string LoadOrCreate()
        {
            string path = Path.Combine(DirectoryManager.LocalRootDirectoryPath, BID_FILE_NAME);
            // Content of only whitespace trims to empty and is replaced like a missing file.
            if (File.Exists(path) && File.ReadAllText(path).Trim() is { Length: > 0 } saved)
            {
                return saved;
            }
            // Format "N" gives 32 hex digits without hyphens.
            string created = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, created);
            return created;
        }
    }
}
