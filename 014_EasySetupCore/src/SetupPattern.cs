/*
 * Setup outcomes for an item: installable, download only or already installed; 0 is Undefined.
 */
namespace EasySetup.Core
{
    public enum SetupPattern
    {
        Undefined = 0,
        Installable = 1,
        DownloadOnly = 2,
        AlreadyInstalled = 3
    }
}
