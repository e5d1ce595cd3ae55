// Stand-in for the online feedback form (a Google Forms formResponse endpoint): listens on
// http://127.0.0.1:PORT/ (PORT the first argument, else 8099), takes each posted form
// (application/x-www-form-urlencoded), prints its fields and answers as a form service does.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace FormServer
{
	public class Server
	{
		private const string Recorded = "<!DOCTYPE html><html><head><title>Feedback</title></head><body><p>Your response has been recorded.</p></body></html>";
		private HttpListener listener;

		/// <summary>Each form received, in order; lock it to read.</summary>
		public readonly List<NameValueCollection> Forms = new List<NameValueCollection>();

		/// <summary>Called with each form received.</summary>
		public event Action<NameValueCollection> Received;

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "form server" }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
				using (var response = context.Response)
				{
					if (context.Request.HttpMethod != "POST")
					{
						response.StatusCode = 405;
						response.AddHeader("Allow", "POST");
						continue;
					}
					string body;
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
					var form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
					lock (Forms) Forms.Add(form);
					Received?.Invoke(form);
					var page = Encoding.UTF8.GetBytes(Recorded);
					response.ContentType = "text/html; charset=utf-8";
					response.OutputStream.Write(page, 0, page.Length);
				}
			}
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 8099;
			var server = new Server();
			server.Received += form =>
			{
				Console.WriteLine("form received:");
				foreach (string name in form) Console.WriteLine(name + " = " + form[name]);
			};
			server.Start(port);
			Console.WriteLine("form server listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
