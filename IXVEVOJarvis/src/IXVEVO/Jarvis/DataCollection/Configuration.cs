namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// Configuration of the data collection service: the data ingress (where telemetry goes) and
    /// the data valve (which says what may go), the queue, the filter cache and the batching.
    /// </summary>
    public class Configuration
    {
        public enum Stack
        {
            Dev,
            CqaStaging,
            Prod
        }

        /// <summary>
        /// One cloud service: its stack, the client id the program has there and its base address
        /// (null for the address the developer setting CloudServiceBaseUrl gives).
        /// </summary>
        public class ServiceConfiguration
        {
            public ServiceConfiguration(Stack stack, string clientId, string baseUrl)
            {
                this.stack = stack;
                this.clientId = clientId;
                this.baseUrl = baseUrl;
            }

            public Stack stack { get; }

            public string clientId { get; }

            public string baseUrl { get; }
        }

        /// <param name="queueMaximumEventAge">Seconds an unsent event is kept.</param>
        /// <param name="queueMaximumEventCount">Unsent events kept at most; the oldest go first.</param>
        /// <param name="filterCacheExpiration">Seconds a data valve answer is kept.</param>
        public Configuration(Stack dataIngressStack, Stack dataValveStack, string dataIngressClientId, string dataValveClientId,
            string dataIngressBaseUrl, string dataValveBaseUrl, int queueMaximumEventAge, int queueMaximumEventCount,
            int filterCacheExpiration, uint batchingMaximumEventPerNotification, uint batchingMinimumEventPerNotification,
            uint batchingMaximumEventAge, uint batchingEvaluationFrequency)
        {
            dataIngress = new ServiceConfiguration(dataIngressStack, dataIngressClientId, dataIngressBaseUrl);
            dataValve = new ServiceConfiguration(dataValveStack, dataValveClientId, dataValveBaseUrl);
            QueueMaximumEventAge = queueMaximumEventAge;
            QueueMaximumEventCount = queueMaximumEventCount;
            FilterCacheExpiration = filterCacheExpiration;
            BatchingMaximumEventPerNotification = batchingMaximumEventPerNotification;
            BatchingMinimumEventPerNotification = batchingMinimumEventPerNotification;
            BatchingMaximumEventAge = batchingMaximumEventAge;
            BatchingEvaluationFrequency = batchingEvaluationFrequency;
        }

        public ServiceConfiguration dataIngress { get; }

        public ServiceConfiguration dataValve { get; }

        public int QueueMaximumEventAge { get; }

        public int QueueMaximumEventCount { get; }

        public int FilterCacheExpiration { get; }

        public bool IsVerboseLoggingEnabled { get; set; }

        /// <summary>
        /// Events that could not be sent are kept and sent again; otherwise they are dropped.
        /// </summary>
        public bool AllowQueue { get; set; }

        /// <summary>
        /// Events are gathered and sent together once there are enough or the oldest is old
        /// enough; otherwise each is sent at once.
        /// </summary>
        public bool AllowBatching { get; set; }

        public uint BatchingMaximumEventPerNotification { get; set; }

        public uint BatchingMinimumEventPerNotification { get; set; }

        /// <summary>Seconds.</summary>
        public uint BatchingMaximumEventAge { get; set; }

        /// <summary>Seconds between two looks at the gathered events.</summary>
        public uint BatchingEvaluationFrequency { get; set; }
    }
}
