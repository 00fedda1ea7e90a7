// Stands in for the vendor's log upload URL (MTSettings.ShareURL, cmd SHARE): accepts
// multipart/form-data POSTs, stores each file part in a folder, remembers the query parameters
// of each upload and answers OK.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace PRIRONOR.Stubs
{
	public class LogReceiverStub
	{
		public const string DefaultPrefix = "http://127.0.0.1:8791/";

		private readonly HttpListener _listener = new HttpListener();
		private readonly string _folder;
		private readonly List<NameValueCollection> _uploads = new List<NameValueCollection>();
		private readonly List<string> _files = new List<string>();
		private Thread _thread;

		public LogReceiverStub(string prefix, string folder)
		{
			_listener.Prefixes.Add(prefix);
			_folder = folder;
		}

		/// <summary>
		/// The query parameters of each accepted upload, in order.
		/// </summary>
		public NameValueCollection[] Uploads
		{
			get { lock (_uploads) return _uploads.ToArray(); }
		}

		/// <summary>
		/// The paths of the stored files, in order.
		/// </summary>
		public string[] Files
		{
			get { lock (_uploads) return _files.ToArray(); }
		}

		public void Start()
		{
			Directory.CreateDirectory(_folder);
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true, Name = "LogReceiverStub" };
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
				string status = "OK";
				try
				{
					Receive(context.Request);
				}
				catch (Exception ex)
				{
					status = "FAIL";
					Console.Error.WriteLine("LogReceiverStub: " + ex.Message);
				}
				try
				{
					byte[] reply = Encoding.UTF8.GetBytes("<ResponseStatus>" + status + "</ResponseStatus>");
					context.Response.StatusCode = status == "OK" ? 200 : 400;
					context.Response.ContentType = "text/xml";
					context.Response.ContentLength64 = reply.Length;
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("LogReceiverStub: " + ex.Message);
				}
			}
		}

		private void Receive(HttpListenerRequest request)
		{
			if (request.HttpMethod != "POST" || request.ContentType == null || !request.ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException("Not a multipart/form-data POST");

			StreamContent body = new StreamContent(request.InputStream);
			body.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
			MultipartMemoryStreamProvider parts = body.ReadAsMultipartAsync().Result;
			List<string> stored = new List<string>();
			foreach (HttpContent part in parts.Contents)
			{
				string fileName = part.Headers.ContentDisposition?.FileName?.Trim('"');
				if (string.IsNullOrEmpty(fileName))
					continue;	//a plain form field
				// Only the name, never a path the sender chose; a name already there gets a number.
				string path = Path.Combine(_folder, Path.GetFileName(fileName));
				for (int i = 1; File.Exists(path); i++)
					path = Path.Combine(_folder, Path.GetFileNameWithoutExtension(fileName) + "_" + i + Path.GetExtension(fileName));
				File.WriteAllBytes(path, part.ReadAsByteArrayAsync().Result);
				stored.Add(path);
			}
			lock (_uploads)
			{
				_uploads.Add(new NameValueCollection(request.QueryString));
				_files.AddRange(stored);
			}
		}

		/// <summary>
		/// Serves on args[0] (or the default prefix), storing into args[1] (or ./received), until
		/// Enter is pressed or the process is killed.
		/// </summary>
		public static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
			string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "received");
			LogReceiverStub receiver = new LogReceiverStub(prefix, folder);
			receiver.Start();
			Console.WriteLine("LogReceiverStub: receiving on " + prefix + " into " + folder);
			// Without a console (input closed) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			receiver.Stop();
		}
	}
}
