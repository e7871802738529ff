/*
 * Interprets NSUrlSession results. StatusCodeHandler returns true only for a non-null response
 * with a 2xx status. ResponseErrorHandler builds a log message, preferring the transport error,
 * then a JSON "message" field, then fixed fallback text.
 */
using System;
using Foundation;

namespace PrintOnTheGo
{
	public static class ResponseHandler
	{
		public static bool StatusCodeHandler(NSUrlResponse response) 
        {
			if (response != null)
			{
				var statusCode = (response as NSHttpUrlResponse).StatusCode;

				// E.g. 204 gives true, while 301 or 404 gives false.
				if (statusCode < 200 || statusCode > 299)
				{
					return false;
				}
				return true;

			}
			return false;
		}

		public static String ResponseErrorHandler(NSError error, NSData data)
        {
			if ( error!= null)
			{
                return error.LocalizedDescription;
			}
			else
			{
				if (data != null && data.Length > 0)
				{
                    NSError serialisationError = null;
                    NSObject dict = NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.AllowFragments, out serialisationError) as NSDictionary;
                    string message = dict?.ValueForKey(new NSString("message"))?.ToString();
                    if (!string.IsNullOrEmpty(message))
                    {
                        return message;
                    }
					// This fallback is used when a body exists but has no message; the one below
					// is used when there is no body at all.
					return "Unknown error Occured";
				}
                return "Unknown Error Occured";
			}
		}
	}
}
