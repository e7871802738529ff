/*
 * Implements the data-acquisition interface with empty methods, so page, event and exception
 * tracking calls are accepted and have no effect.
 */
namespace Chimera.Common
{
    public class DefaultDataAcquisitionService : IDataAcquisitionService
    {
        public void TrackPageInformation(string pageNameToTrack)
        {
        }

        public void TrackEventInformation(string eventCategory, string eventAction, string eventLabel, long eventValue)
        {

        }

        public void TrackExceptionInformation(string exceptionMessageToTrack, bool isFatalException)
        {

        }
    }
}
