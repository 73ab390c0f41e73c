/*
 * Install kinds, Standard or Custom, with 0 as Undefined.
 */
namespace EasySetup.Core
{
    public enum InstallType
    {
        Undefined = 0,
        Standard = 1,
        Custom = 2
    }
}
