/*
 * Permit check outcome; None (1) means no error, distinct from Undefined (0).
 */
namespace EasySetup.Core.ConsentManagement
{
    public enum PermitCheckError
    {
        Undefined = 0,
        None = 1,
        ErrorOccurred = 2
    }
}
