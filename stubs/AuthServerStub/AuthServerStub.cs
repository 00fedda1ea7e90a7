// Stands in for the vendor's sign-in service (the AuthAPI behind the AEK login, the OAuth key
// calls and the TORREREN login). It always refuses: every request gets a FAIL login reply with
// an error detail and no CryptKey, which the program reads as invalid credentials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PRIRONOR.Stubs
{
	public class AuthServerStub
	{
		public const string DefaultPrefix = "http://127.0.0.1:8790/";
		public const string Refusal = "<ResponseLogin><ResponseStatus>FAIL</ResponseStatus><ErrorDetail>Invalid username or password.</ErrorDetail></ResponseLogin>";

		private readonly HttpListener _listener = new HttpListener();
		private readonly List<string> _requests = new List<string>();
		private Thread _thread;

		public AuthServerStub(string prefix)
		{
			_listener.Prefixes.Add(prefix);
		}

		/// <summary>
		/// The requests received so far, each as "METHOD url" followed by " body" when a body was
		/// sent.
		/// </summary>
		public string[] Requests
		{
			get { lock (_requests) return _requests.ToArray(); }
		}

		public void Start()
		{
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true, Name = "AuthServerStub" };
			_thread.Start();
		}

		public void Stop()
		{
			_listener.Stop();
			_listener.Close();
			_thread?.Join(5000);
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;	//stopped
				}
				try
				{
					string body;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						body = reader.ReadToEnd();
					string request = context.Request.HttpMethod + " " + context.Request.Url;
					if (body.Length > 0)
						request += " " + body;
					lock (_requests)
						_requests.Add(request);

					byte[] reply = Encoding.UTF8.GetBytes(Refusal);
					context.Response.StatusCode = 200;
					context.Response.ContentType = "text/xml";
					context.Response.ContentLength64 = reply.Length;
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("AuthServerStub: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Serves on args[0] (or the default prefix) until Enter is pressed or the process is
		/// killed.
		/// </summary>
		public static void Main(string[] args)
		{
			AuthServerStub server = new AuthServerStub(args.Length > 0 ? args[0] : DefaultPrefix);
			server.Start();
			Console.WriteLine("AuthServerStub: refusing every login on " + (args.Length > 0 ? args[0] : DefaultPrefix));
			// Without a console (input closed) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			server.Stop();
		}
	}
}
