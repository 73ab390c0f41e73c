/*
 * Reports the region and language currently in effect, each as a string.
 */
namespace TorvoVia.Service {
 public interface ILocalizeService
 {
  string GetCurrentRegion();
  string GetCurrentLanguage();
 }
}
