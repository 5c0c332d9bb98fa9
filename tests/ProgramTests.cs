/*
 * Tests Program.Main end to end by capturing what it prints and standing up one-shot local HTTP
 * listeners that record the request they get. Serve writes each request into the shared seen
 * field, so a test can check both Main's reply and what it sent. A port from FreePort that is
 * never served gives a host that refuses connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace dmscmnd.Tests
{
	public class ProgramTests
	{
		string seen;

		// Serves one request on localhost:port, records it in seen and answers reply.
		void Serve(int port, string reply)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			// The listener starts before Serve returns, so the port is already open when Main
			// posts.
			listener.Start();
			Task.Run(() =>
			{
				HttpListenerContext context = listener.GetContext();
				seen = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.ContentType
					+ " " + new StreamReader(context.Request.InputStream).ReadToEnd();
				byte[] data = Encoding.UTF8.GetBytes(reply);
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
				// Stopping after one request frees the port, so each Serve call answers only once.
				listener.Stop();
			});
		}

		static int FreePort()
		{
			// Port 0 makes the system pick an unused port, which is then released for a listener
			// to reuse.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Run(params string[] args)
		{
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			Program.Main(args);
			return output.ToString().TrimEnd();
		}

		[Fact]
		public void PrintsUsage()
		{
			Assert.Contains("Usage:", Run());
			Assert.Equal(Run(), Run("-h"));
		}

		[Fact]
		public void PostsCommandAndPrintsReply()
		{
			int port = FreePort();
			Serve(port, "OK:1");
			Assert.Equal("OK:1", Run("HOST:localhost:" + port, "command:send-message", "to:+44 1&2", "nocolon", ":leading", "message:Olá", "command:x"));
			// Entries without a key are missing from the body, and the later command entry is sent
			// as a form field.
			Assert.Equal("POST /http/send-message application/x-www-form-urlencoded to=%2b44+1%262&message=Ol%c3%a1&command=x", seen);
		}

		[Fact]
		public void FailsOverAcrossHosts()
		{
			int dead = FreePort(), port = FreePort();
			Serve(port, "eRRor:1 busy");
			Serve(9710, "OK:2");
			// A reply starting with error in any letter case moves on to the next host, and the
			// bare host is served on 9710.
			Assert.Equal("OK:2", Run("host:localhost:" + dead, "host:localhost:" + port, "host:localhost", "host:localhost:" + dead, "command:c"));
			port = FreePort();
			Serve(port, "Error:1 busy");
			Assert.Equal("Error:1 busy", Run("host:localhost:" + dead, "host:localhost:" + port, "command:c"));
			port = FreePort();
			Serve(port, "Error:1 busy");
			// An error reply followed by an unreachable host expects error code 301.
			Assert.StartsWith("ERROR:301 ", Run("host:localhost:" + port, "host:localhost:" + dead, "command:c"));
		}

		[Fact]
		public void ReportsUnknownErrorWithoutHost()
		{
			Assert.Equal("ERROR:300 Unknown error", Run("command:send-message", "to:1"));
		}
	}
}
