namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// Names of the events between the program and the data collection service: CdmEvent carries
    /// telemetry to the service, CdmEventStatus tells the publisher what became of it.
    /// </summary>
    public static class JarvisDataCollectionEventName
    {
        public const string CdmEvent = "com.hp.jarvis.datacollection.cdmEvent";

        public const string CdmEventStatus = "com.hp.jarvis.datacollection.cdmEventStatus";
    }
}
