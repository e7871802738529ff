/*
 * Exposes one lazily created, shared ITracker built on Tracker_Base.
 */
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Http;


namespace IXVEVO.AppTracking
{
    public class Tracker : Tracker_Base, ITracker
    {
		private static ITracker _instance;
		
		/// <summary>
		/// Creates the tracker on first access, then returns the cached one.
		/// </summary>
		public static ITracker Instance => _instance ?? (_instance = new Tracker());
		
		public Tracker()
        {
        }
    }
}
