/*
 * Parses "key:value" command-line arguments into a list of host base URLs, a command page name and
 * a URL-encoded form body, then POSTs that body to each host in turn and prints one response line.
 * Hosts are tried in argument order, and the loop stops at the first reply that does not begin
 * with "error" in any letter case, so later hosts act as fallbacks. If every host fails, the last
 * error text is printed.
 */
using System;
using System.Collections;
using System.Web;
using System.Text;
using System.Net;
using System.IO;

namespace dmscmnd 
{
	class Program 
	{
		public static void Main(string[] args) 
		{
			// Printed unchanged when no host argument was given, since the request loop then never
			// runs.
			string strResponse = "ERROR:300 Unknown error";
			string strURL;
			ArrayList aHost = new ArrayList();	
			string strCommand = "";
			string strParameters = "";
			bool hasCommand = false;
			string key, val;
			HttpWebRequest req;
			HttpWebResponse resp;
			byte[] data;

			// The body is sent with the request rather than after waiting for a 100-Continue
			// reply.
			ServicePointManager.Expect100Continue = false;

			// Check to see if help requested, or no arguments were given.
			if (args.Length == 0 || (args.Length == 1 && args[0] == "-h")) 
			{
				Console.WriteLine("Weldador SMS Server CommandLine Client 1.0.0.2");
				Console.WriteLine("");

				Console.WriteLine("Usage:");
				Console.WriteLine("dmscmnd.exe \"key1:value1\" \"key2:value2\" \"key3:value3\" ...");
				Console.WriteLine("");
				Console.WriteLine("Manditory key names:");
				Console.WriteLine("      host:    The host name and port number of the Web Connector.");
				Console.WriteLine("               Use multiple host keys/value combination for redundancy support.");
				Console.WriteLine("               e.g. \"host:host1:9710\" \"host:host2:9710\"");
				Console.WriteLine("      command: HTTP page name, e.g. \"command:send-message\"");
				Console.WriteLine("");
				Console.WriteLine("Other key names are optional or dependent on the command.");
				Console.WriteLine("See the Web Connector HTTP API specifications for command");
				Console.WriteLine("names, parameters and return values.");
				Console.WriteLine("");
				Console.WriteLine("Example:");
				Console.WriteLine("dmscmnd.exe \"host:localhost:9710\" \"command:send-message\" ^");
				Console.WriteLine("\"to:+44xxxxxxxx\" \"message:Message to send\"");
				return;
			}

			foreach (string param in args) 
			{
				try 
				{
					// Arguments with no colon, or with a colon as the first character, are skipped
					// silently.
					if (param.IndexOf(':') > 0) 
					{
						// Splits at the first colon only, so "host:host1:9710" gives key "host"
						// and value "host1:9710".
						key = param.Substring(0, param.IndexOf(':'));
						val = param.Substring(param.IndexOf(':') + 1);

						// Make the key names case insensitive.
						if (key.ToLowerInvariant() == "host") 
						{
							// Hosts are built up as IP:Port.  If no port supplied use the default.
							if (val.IndexOf(':') > 0)
								aHost.Add("http://" + val + "/http/");
							else
								aHost.Add("http://" + val + ":9710/http/");
						} 
						else if (hasCommand == false && key.ToLowerInvariant() == "command") 
						{
							// Only the first command argument sets the page, and any later command
							// keys fall to the else branch as form parameters.
							strCommand = val;
							hasCommand = true;
						} 
						else 
						{
							// Joins pairs with "&", so to and message arguments give
							// "to=...&message=...".
							if (strParameters.Length > 0)
								strParameters += "&";

							strParameters += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(val);
						}
					}
				} 
				catch 
				{
				}
			}

			foreach (string host in aHost)
			{
				try
				{
					strURL = host + strCommand;
					req = (HttpWebRequest) WebRequest.Create(strURL);
					req.ContentType = "application/x-www-form-urlencoded";
					req.Method = "POST";

					data = Encoding.UTF8.GetBytes(strParameters);
					req.ContentLength = data.Length;
					using (Stream stream = req.GetRequestStream())
						stream.Write(data,0,data.Length);

					using (resp = (HttpWebResponse) req.GetResponse()) 
						strResponse = (new StreamReader(resp.GetResponseStream())).ReadToEnd();

					// A reply starting with "error" is kept in case no later host does better.
					if (strResponse.ToLowerInvariant().StartsWith("error") == false)
						break;
				}
				catch (Exception ex)
				{
					// A connection or HTTP failure is recorded in the same error format, and the
					// next host is tried.
					strResponse = "ERROR:301 " + ex.Message;
				}
			}

			Console.WriteLine(strResponse);
		}
	}
}
