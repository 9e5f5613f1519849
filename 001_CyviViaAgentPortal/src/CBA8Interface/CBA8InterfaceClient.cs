using System;
using System.IO;
using System.Net;
using System.Text;

namespace CBA8Interface
{
	/// <summary>
	/// Remote-agent transfer client: sends a request to the agent's web server on a host
	/// ("host" or "host:port") and hands back its answer. Only the HTTP transport is served
	/// here; NT RPC and SSH transports are not.
	/// </summary>
	public class CBA8InterfaceClient
	{
		public const int ErrorNoConnection = -1;
		public const int ErrorTransportNotAvailable = -2;

		public bool enableNTLM;
		public bool enableNTRPC;
		public bool enableSSH;
		private bool _initialized;

		public void initRAXfer()
		{
			_initialized = true;
		}

		/// <summary>
		/// Sends verb + page to the host with the given extra headers ("Name: value\r\n" lines)
		/// and body. Returns 0 on an HTTP 2xx answer, else the HTTP status code, or a negative
		/// error code. <paramref name="size"/> above 0 limits the characters kept of the answer;
		/// <paramref name="reserved"/> is always empty from the callers.
		/// </summary>
		public int RAXferRequestEx(string host, string verb, string page, string headers, byte[] body, string reserved, int size, ref string result)
		{
			if (enableNTRPC || enableSSH)
				return ErrorTransportNotAvailable;
			if (!_initialized)
				initRAXfer();
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + page);
				request.Method = verb;
				request.Timeout = 30000;
				request.UseDefaultCredentials = enableNTLM;
				AddHeaders(request, headers);
				if (body != null && body.Length > 0)
				{
					request.ContentLength = body.Length;
					using (Stream s = request.GetRequestStream())
						s.Write(body, 0, body.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					result = ReadAnswer(response, size);
					return 0;
				}
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if (response == null)
					return ErrorNoConnection;
				using (response)
				{
					result = ReadAnswer(response, size);
					return (int)response.StatusCode;
				}
			}
		}

		public int RAXferRequestEx(string host, string verb, string page, string headers, byte[] body, string reserved, int size, string result)
		{
			return RAXferRequestEx(host, verb, page, headers, body, reserved, size, ref result);
		}

		private static void AddHeaders(HttpWebRequest request, string headers)
		{
			if (string.IsNullOrEmpty(headers))
				return;
			foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon <= 0)
					continue;
				string name = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();
				if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
					request.ContentLength = long.Parse(value);
				else
					request.Headers[name] = value;
			}
		}

		private static string ReadAnswer(HttpWebResponse response, int size)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				string answer = reader.ReadToEnd();
				return size > 0 && answer.Length > size ? answer.Substring(0, size) : answer;
			}
		}
	}
}
