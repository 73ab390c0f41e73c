/*
 * Region kinds with OTHER as 0, the default; ZaldenoSetupService tests for US and EU.
 */
namespace EasySetup.Core
{
    public enum EnvironmentRegionType
    {
        OTHER = 0,
        US = 1,
        EU = 2,
        JP = 3,
        CH = 4
    }
}
