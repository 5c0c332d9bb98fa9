// A stand-in for the SMS server's Web Connector, for running dmscmnd on this machine; not the real server.
// It serves http://localhost:PORT/http/COMMAND (PORT from the first argument, default 9710) and writes
// each message it is asked to send to its console in place of an SMS going out.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace WebConnector
{
	class Program
	{
		static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : "9710";
			int messages = 0;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/http/");
			listener.Start();
			Console.WriteLine("Web Connector stand-in listening on port " + port);

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string command = context.Request.Url.AbsolutePath.Substring("/http/".Length);
				var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
				string reply;

				if (command != "send-message")
					reply = "ERROR:unknown command " + command;
				else if (string.IsNullOrEmpty(form["to"]))
					reply = "ERROR:missing to";
				else if (string.IsNullOrEmpty(form["message"]))
					reply = "ERROR:missing message";
				else
				{
					messages++;
					Console.WriteLine("Message " + messages + " to " + form["to"] + ": " + form["message"]);
					reply = "OK:" + messages;
				}

				byte[] data = Encoding.UTF8.GetBytes(reply);
				context.Response.ContentType = "text/plain";
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
			}
		}
	}
}
