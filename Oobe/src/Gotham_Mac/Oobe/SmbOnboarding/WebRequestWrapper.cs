/*
 * Performs a blocking HTTP GET and returns either the response body read as UTF-8 or the URI that
 * finally answered. No exception leaves WebGetRequest: on failure it returns null and leaves a
 * short reason in OutputStatus, which is cleared at the start of every call.
 */
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using IXVEVO.Jarvis.Logger;

namespace Gotham_Mac.Oobe.SmbOnboarding
{
	public class WebRequestWrapper
	{
		/// <summary>
		/// defines the default web server timeout value
		/// </summary>
		private const int DEFAULT_WEB_SERVER_TIMEOUT = 15000; // in milli seconds

		private readonly ILogHelper _logger; 

		/// <summary>
		/// Empty after a success. After a failure it holds "WebException=" plus the status, or the
		/// exception's type name.
		/// </summary>
		public string OutputStatus { get; private set; }

		public string WebGetRequest(System.Uri address, bool returnResponseUri, string userAgent, int timeoutMs)
		{
			string output = null;
			OutputStatus = string.Empty;

			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(address);
				httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
				httpWebRequest.Method = "GET";
				if (userAgent != null)
				{
					httpWebRequest.UserAgent = userAgent;
				}

				// A zero or negative timeout falls back to the 15000 ms default.
				if (timeoutMs <= 0)
				{
					httpWebRequest.Timeout = DEFAULT_WEB_SERVER_TIMEOUT;
				}
				else
				{
					httpWebRequest.Timeout = timeoutMs;
				}

				// IMPORTANT: disable caching
				httpWebRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);

				// get webResponse
				using (WebResponse webresponse = httpWebRequest.GetResponse())
				{
					// ResponseUri is the address that answered, which differs from the request
					// address when a redirect was followed.
					if (returnResponseUri)
					{
						output = webresponse.ResponseUri.ToString();
					}
					else
					{
						// get outputstream
						Stream dataStream = webresponse.GetResponseStream();
						// With no stream, output stays null while OutputStatus stays empty, so a
						// null result alone does not mean failure.
						if (dataStream != null)
						{
							// read stream
							using (StreamReader streamReader = new StreamReader(dataStream, Encoding.UTF8))
							{
								output = streamReader.ReadToEnd();
							}
						}
					}
				}
			}

			catch (WebException webException)
			{
				// GetResponse also throws WebException for HTTP error statuses, so a 404 ends here
				// with OutputStatus "WebException=ProtocolError".
				output = null;
				OutputStatus = "WebException=" + webException.Status.ToString();
				string statusString = "WebException caught: " + webException.Status.ToString() + ", Request address: " + address?.ToString() + " - " + webException.Message;
				_logger?.LogInfo(LogLevel.INFO, () => $"Error= {statusString + address?.ToString()},Exception={webException} " );
				_logger?.LogInfo(LogLevel.INFO, () => "WebGetRequestError=" + OutputStatus + "; address = " + address?.ToString());
			}

			catch (System.Exception webException)
			{
				// Any other failure ends here, such as a null address or a non-HTTP scheme failing
				// the HttpWebRequest cast; OutputStatus then becomes, for example,
				// "System.InvalidCastException".
				output = null;
				OutputStatus = webException.GetType().ToString();
				string statusString = "Exception caught: " + webException.GetType()?.ToString() + ", Request address: " + address?.ToString();
				_logger?.LogInfo(LogLevel.INFO, () =>$"Error= {statusString + address?.ToString()},Exception={webException} ");
				_logger?.LogInfo(LogLevel.INFO, () => "WebGetRequestError=" + OutputStatus + "; address = " + address?.ToString());
			}

			return output;
		}
	}
}
