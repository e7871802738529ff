namespace Chimera.Common
{
    /// <summary>
    /// Receives the analytics events: pages shown, actions taken and exceptions.
    /// </summary>
    public interface IDataAcquisitionService
    {
        void TrackPageInformation(string pageNameToTrack);

        void TrackEventInformation(string eventCategory, string eventAction, string eventLabel, long eventValue);

        void TrackExceptionInformation(string exceptionMessageToTrack, bool isFatalException);
    }

    /// <summary>
    /// The analytics service in use; it records nothing until a host sets its own.
    /// </summary>
    public static class DataAcquisitionService
    {
        public static IDataAcquisitionService Instance { get; set; } = new DefaultDataAcquisitionService();
    }

    /// <summary>
    /// Gives the text shown for a string id.
    /// </summary>
    public interface ILocalizedStringProvider
    {
        string GetLocalizedString(string StringID);
    }
}
