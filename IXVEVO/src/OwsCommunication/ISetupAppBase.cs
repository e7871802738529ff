/*
 * Holds the client and display settings a setup app supplies: client id, version, language,
 * country, and view width and height.
 */
using Newtonsoft.Json;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Ows;

namespace IXVEVO.OwsCommunication
{
	public interface ISetupAppBase
	{
		//Properties
        string clientID { get; set; }
		string version { get; set; }
		string language { get; set; }
		string country { get; set; }
        int viewWidth { get; set; }
        int viewHeight { get; set; }
    }
}
