/*
 * Package run outcomes numbered 0 to 4; zero is Undefined and Success is 1.
 */
namespace EasySetup.Core.PackageControl
{
    public enum RunErrorType
    {
        Undefined,

        Success,

        FailedToExtract,

        FailedToRun,

        UnexpectedPackage
    }
}
