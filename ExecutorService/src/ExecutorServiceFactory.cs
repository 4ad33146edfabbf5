/*
 * Holds one process-wide executor service: Initialize builds a named pipe connector keyed by the
 * process id, hands it to a proxy that launches the service, and exposes the result through
 * ExecutorService.
 */
namespace ExecutorService
{
    public sealed class ExecutorServiceFactory
    {
        private ExecutorServiceFactory() {}
        public static ExecutorServiceFactory Instance { get { return _instance; } }
        public IExecutorService ExecutorService { get; private set; }

        public void Initialize(string processUniqueId, string binDir, string logOutputDir, string customComponentDir, string definitionDir, int connectionTimeoutSec = 60, int terminationTimeoutSec = 5)
        {
            // Only the first call takes effect; later calls keep the existing service and ignore
            // their arguments.
            if (ExecutorService != null) { return; }

            var connector = NamedPipeConnector.Create(processUniqueId, connectionTimeoutSec);
            ExecutorService = ExecutorServiceProxy.Create(connector, processUniqueId, binDir, logOutputDir, customComponentDir, definitionDir, terminationTimeoutSec);
        }

        static ExecutorServiceFactory _instance = new ExecutorServiceFactory();
    }
}
