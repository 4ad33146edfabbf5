/*
 * Sends request text to a service, with or without awaiting a reply.
 */
namespace ExecutorService
{
    /// <summary>
    /// Connector interface
    /// </summary>
    public interface IConnector
    {
        bool Sync(string request, out string response);
        bool Async(string request);
    }
}
