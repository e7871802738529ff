namespace IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes
{
    /// <summary>
    /// What the printer answers to a report print request (CDM report print).
    /// </summary>
    public class Content
    {
        public string ReportId { get; set; }

        public string State { get; set; }
    }
}
