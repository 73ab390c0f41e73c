/*
 * Two model generation kinds; zero is Newest, so an unset value reads as Newest.
 */
namespace EasySetup.Core.SettingInformation
{
    public enum ModelGenerationTypes
    {
        Newest,
        DownloadOnly,
    }
}
