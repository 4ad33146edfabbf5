/*
 * Runs conversions on an external service and shuts that service down.
 */
namespace ExecutorService
{
    public interface IExecutorService
    {
        bool Convert(string command, string inputFilePath, out string message);
        bool Terminate();
    }
}
