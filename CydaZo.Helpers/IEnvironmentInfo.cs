/*
 * Reports the operating system, processor architecture, whether it is ARM, and the runtime
 * framework description.
 */
namespace CydaZo.Helpers
{
    public interface IEnvironmentInfo
    {
        string OsDescription { get; }
        string ProcessorArchitecture { get; }
        bool IsArmProcessor { get; }
        string FrameworkDescription { get; }
    }
}
