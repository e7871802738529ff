/*
 * Mutable builder for a single HTTP request, whose setters return this so calls can chain. Path
 * pieces are appended and headers with the same key are merged. CreateURLRequest assembles base
 * URL + "api/v1/" + path, adds "?param" when set, and attaches headers, method, body and a
 * 30-second timeout.
 */
using System;
using Foundation;

namespace PrintOnTheGo
{
	public class RESTRequester
	{
		public string url;
		public string path;
		public string method;
		public string param;
		public string body;
		public NSMutableDictionary headers = new NSMutableDictionary();
		public RESTRequester(String urlpath)
        {
			url = urlpath;
		}

		public RESTRequester AddPathComponent(string component)
        {
			// Path starts null, and null + string gives the string, so the first piece needs no
			// special case.
			path += component;
			return this;
		}

		public RESTRequester SetMethod(string httpmethod)
        {
			method = httpmethod;
			return this;
		}

		public RESTRequester AddParams(string value)
        {
			// Replaces any earlier value rather than appending.
			param = value;
			return this;
		} 

		public RESTRequester AddHeader(NSDictionary value)
        {
			foreach (var key in value.Keys)
			{
				// A repeated key has its values joined with ';', e.g. two Cookie entries "a=1" and
				// "b=2" become "a=1;b=2".
				if (headers.ContainsKey(key))
				{
					// we have cookies !! appending with ';' 
					var cookie = NSObject.FromObject( string.Format("{0};{1}",headers.ValueForKey(new NSString(key.Description)),value.ValueForKey(new NSString(key.Description)) ) );
					headers.Remove(key);
					headers.Add(key,cookie);
				}
				else
				{
					headers.Add(key,value.ValueForKey(new NSString(key.Description)));
				}
			}
			return this;
		}

		public RESTRequester setBody(string apibody)
        {
			body = apibody;
			return this;
		}

		public NSMutableUrlRequest CreateURLRequest()
        {
			string finalUrl = url+ConstantClass.ROAM_API_VERSION+path;
            string urlString;
            if (param != null)
			{
                urlString = finalUrl + "?" + param;
			}
			else
			{
                urlString = finalUrl;
			}

			var request = new NSMutableUrlRequest(new NSUrl(urlString));
			request.Headers = headers;
			request.HttpMethod = method;
			if (body != null)
			{
				request.Body = NSData.FromString(body);
			}
			request.TimeoutInterval = 30;
            return request;
		}
	}
}
