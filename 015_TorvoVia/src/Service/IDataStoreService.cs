/*
 * Supplies the directories that hold per-user application data and account information.
 */
using System.IO;

namespace TorvoVia.Service
{
 public interface IDataStoreService
 {
  DirectoryInfo GetUserApplicationDataDirectory();
  DirectoryInfo GetZaldenoAccountInfoDirectory();
 }
}
