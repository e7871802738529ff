/*
 * Data shapes for the Branch HTTP calls in BranchManager. BranchData is the outer reply of the
 * open call. Its data member holds a second JSON text, which is cleaned and then read into
 * BranchRespose. CustomEvent, with its UserData, CustomData and Metadata parts, is serialized as
 * the custom-event request body. The property names are used as the JSON keys as written, which is
 * why they are lower-case with underscores.
 */
namespace IXVEVO.CoreVm {

	public class BranchData{
		public string session_id { get; set; }
		/// <summary>
		/// Holds JSON as a string, not as an object, so the caller must deserialize it a second
		/// time.
		/// </summary>
		public string data { get; set; }
		public string device_fingerprint_id { get; set; }
	}

	public class BranchRespose{
		
		public string referring_link { get; set; }

		/// <summary>
		/// Binds the JSON key "3p" to original_url, because a C# name cannot begin with a digit.
		/// </summary>
		[Newtonsoft.Json.JsonProperty ("3p")]
		public string original_url { get; set; }
		public string deeplink_path { get; set; }
		/// <summary>
		/// Declared as int, so a number outside the int range makes deserialization throw, and
		/// TalkToBranchIO then returns null.
		/// </summary>
		public int click_timestamp { get; set; }
		public string jumpid { get; set; }
		public bool match_guaranteed { get; set; }
		public bool clicked_branch_link { get; set; }
		public string productnumber { get; set; }
		public string id { get; set; }

		public bool is_first_session { get; set; }
		public string channel { get; set; }
		public string deeplink_no_attribution{ get; set; }
		public string utm_source{ get; set; }
		public string m{ get; set; }
		public string login_type{ get; set; }
		public string utm_campaign{ get; set; }
		public string og_image_url{ get; set; }
		public string feature{ get; set; }
		public string fallback_url{ get; set; }
		public string canonical_url{ get; set; }
		public string campaign{ get; set; }
	}

	//class CustomData for BranchIO
	public class CustomData{	
		public string custom_data { get; set; }
	}

	//class Metadata for BranchIO
	public class Metadata{

	}

	//class CustomEvent for BranchIO
	public class CustomEvent{
		public string name { get; set; }
		public string customer_event_alias { get; set; }
		/// <summary>
		/// Filled from SystemInfo in SendCustomEventToBranch. Fields that are not set there keep
		/// their defaults.
		/// </summary>
		public UserData user_data { get; set; }
		public CustomData custom_data { get; set; }
		/// <summary>
		/// Never set by SendCustomEventToBranch, so it stays unassigned in the sent event.
		/// </summary>
		public Metadata metadata { get; set; }
		public string branch_key { get; set; }
	}

	//class UserData for BranchIO
	public class UserData{
		public string os { get; set; }
		public string os_version { get; set; }
		public string environment {get;set;}
		public string aaid {get;set;}
		public string android_id {get;set;}
		public bool limit_ad_tracking {get;set;}
		public string developer_identity {get;set;}
		public string country {get;set;}
		public string language {get;set;}
		public string local_ip {get;set;}
		public string brand {get;set;}
		public string app_version {get;set;}
		public string model {get;set;}
		public int screen_dpi {get;set;}
		public int screen_height {get;set;}
		public int screen_width {get;set;}
	}
}
