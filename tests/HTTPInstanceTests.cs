/*
 * Tests HTTPInstance, made by HTTPHost.GetInstance, against LocalHttpServer, a loopback
 * HttpListener shared by the class as an xUnit class fixture. The server answers on fixed paths,
 * so each test can see what the client actually sent: body and content type, Host header, chunked
 * bytes and parsed multipart parts. The remaining tests cover error statuses, streaming into a
 * ByteBufferQueue, and masking of credentials in logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PRIRONOR.HTTPHandler;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// A local HTTP server on 127.0.0.1: /text says hello, /echo answers "content type|body",
	/// /missing is a 404, /stream sends StreamBytes chunked, /multipart lists the parts it parsed,
	/// /host answers the Host header; it also listens under the name localhost.
	/// </summary>
	public sealed class LocalHttpServer : IDisposable
	{
		/// <summary>
		/// 20000 bytes cycling from 0 to 250 (i = 251 gives 0 again), so a dropped or reordered
		/// chunk breaks the sequence.
		/// </summary>
		public static readonly byte[] StreamBytes = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251)).ToArray();
		private readonly HttpListener _listener = new HttpListener();
		public string Url { get; }

		public LocalHttpServer()
		{
			// Port 0 lets the system pick a free port; it is read back and released before
			// HttpListener binds to it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = $"http://127.0.0.1:{port}/";
			_listener.Prefixes.Add(Url);
			// The localhost prefix lets the same server answer requests whose Host is localhost.
			_listener.Prefixes.Add($"http://localhost:{port}/");
			_listener.Start();
			// The loop runs on the thread pool, so the constructor returns as soon as listening
			// starts.
			Task.Run(Serve);
		}

		private async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext ctx;
				// GetContextAsync throws once Dispose closes the listener, which ends the loop.
				try { ctx = await _listener.GetContextAsync(); } catch { return; }
				var req = ctx.Request;
				var res = ctx.Response;
				byte[] body;
				// The whole request body is read before routing, so every path sees it as raw
				// bytes.
				using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
				// Latin-1 maps each byte to exactly one char, so binary multipart content passes
				// through the regex byte for byte.
				string latin1 = Encoding.GetEncoding("ISO-8859-1").GetString(body);
				byte[] reply;
				switch (req.Url.AbsolutePath)
				{
					case "/text": reply = Encoding.UTF8.GetBytes("hello"); break;
					case "/echo": reply = Encoding.UTF8.GetBytes($"{req.ContentType}|{Encoding.UTF8.GetString(body)}"); break;
					case "/host": reply = Encoding.UTF8.GetBytes(req.UserHostName); break;
					// SendChunked makes the reply use chunked transfer encoding, which exercises
					// the client's streaming read.
					case "/stream": res.SendChunked = true; reply = StreamBytes; break;
					case "/multipart":
						// Takes the boundary from the content type, quoted or not.
						string boundary = Regex.Match(req.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value;
						// Splitting on "--boundary" leaves a preamble, which is skipped, and a
						// closing piece starting with "--", which is dropped. Each remaining part
						// is matched for name, optional filename and content, and reported as
						// name:filename:content, or BAD when it does not fit.
						var parts = latin1.Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1).Where(p => !p.StartsWith("--"))
							.Select(p => Regex.Match(p, "^\r\nContent-Disposition: form-data; name=\"([^\"]*)\"(?:; filename=\"([^\"]*)\")?\r\n(?:Content-Type: [^\r]*\r\n)?\r\n(.*)\r\n$", RegexOptions.Singleline))
							.Select(m => m.Success ? $"{m.Groups[1].Value}:{m.Groups[2].Value}:{m.Groups[3].Value}" : "BAD");
						reply = Encoding.UTF8.GetBytes(string.Join("\n", parts));
						break;
					// Any other path is a 404 with a short body, so error handling can check both
					// the status and the body.
					default: res.StatusCode = 404; reply = Encoding.UTF8.GetBytes("not here"); break;
				}
				res.OutputStream.Write(reply, 0, reply.Length);
				res.Close();
			}
		}

		public void Dispose() => _listener.Close();
	}

	public class HTTPInstanceTests : IClassFixture<LocalHttpServer>
	{
		private readonly string _url;
		public HTTPInstanceTests(LocalHttpServer server) { _url = server.Url; }

		/// <summary>
		/// Each test gets its own instance from a new host, so settings such as ContentType do not
		/// carry over between tests.
		/// </summary>
		private static HTTPInstance NewInstance() => new HTTPHost().GetInstance(null);

		[Fact]
		public async Task GetAndGetAsyncReturnTheBody()
		{
			var http = NewInstance();
			Assert.Equal("hello", http.GET(_url + "text"));
			// The server routes on AbsolutePath only, so the query string still reaches /text.
			Assert.Equal("hello", await http.GETAsync(_url + "text?x=1"));
			Assert.Equal(HttpStatusCode.OK, http.StatusCode);
		}

		[Fact]
		public void PostStringSendsTheBodyWithTheGuessedContentType()
		{
			var http = NewInstance();
			// With no ContentType set, the JSON body goes out as application/json and the
			// key=value body as form-urlencoded.
			Assert.Equal("application/json|{\"a\":1}", http.POST(_url + "echo", "{\"a\":1}"));
			Assert.Equal("application/x-www-form-urlencoded|a=1&b=2", http.POST(_url + "echo", "a=1&b=2"));
		}

		[Fact]
		public void ForcedIP4RequestsSendEachOnesHostName()
		{
			var http = new HTTPHost { ForceIP4 = true }.GetInstance(null);
			string local = _url.Replace("127.0.0.1", "localhost");
			Assert.Equal(new Uri(_url).Authority, http.GET(_url + "host"));
			Assert.Equal(new Uri(local).Authority, http.GET(local + "host"));
		}

		[Fact]
		public async Task PostBytesSendsThemWithTheSetContentType()
		{
			var http = NewInstance();
			http.ContentType = "application/octet-stream";
			Assert.Equal("application/octet-stream|raw bytes", await http.POSTAsync(_url + "echo", Encoding.UTF8.GetBytes("raw bytes")));
		}

		[Fact]
		public void ErrorStatusReturnsNullAndKeepsStatusAndBody()
		{
			var http = NewInstance();
			// On a 404, GET returns null, but StatusCode, ResponseString and an error naming the
			// URL are kept.
			Assert.Null(http.GET(_url + "missing"));
			Assert.Equal(HttpStatusCode.NotFound, http.StatusCode);
			Assert.Equal("not here", http.ResponseString);
			Assert.Contains(MTError.GetErrors(), e => e.Source == "HTTP" && e.Message.Contains(_url + "missing"));
		}

		[Fact]
		public async Task GetStreamingQueuesEveryByte()
		{
			var queue = new ByteBufferQueue();
			Assert.True(await NewInstance().GETStreaming(_url + "stream", queue));
			// The private _queue is compared directly, so every byte of the chunked reply must
			// have been queued in order.
			Assert.Equal(LocalHttpServer.StreamBytes, AppFixture.Field<Queue<byte>>(queue, "_queue"));
		}

		[Fact]
		public async Task GetStreamingFromFileQueuesTheFileOrFailsWhenMissing()
		{
			string file = Path.GetTempFileName();
			byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
			File.WriteAllBytes(file, data);
			var http = NewInstance();
			var queue = new ByteBufferQueue();
			try
			{
				Assert.True(await http.GETStreamingFromFile(file, queue));
				Assert.Equal(data, AppFixture.Field<Queue<byte>>(queue, "_queue"));
			}
			finally { File.Delete(file); }
			// Once the file is deleted, the same call returns false instead of throwing.
			Assert.False(await http.GETStreamingFromFile(file, queue));
		}

		[Fact]
		public void LogFilterRemoveBasicAuthMasksTheCredentials()
		{
			// Only the value after "Authorization: Basic" is replaced; the other lines and their
			// CRLFs stay as they were.
			Assert.Equal("A\r\nAuthorization: Basic <removed>\r\nB: 1\r\n", HTTPInstance.LogFilterRemoveBasicAuth("A\r\nAuthorization: Basic dXM6cHc=\r\nB: 1\r\n"));
			Assert.Null(HTTPInstance.LogFilterRemoveBasicAuth(null));
			Assert.Equal("A\r\nB: 1\r\n", HTTPInstance.LogFilterRemoveBasicAuth("A\r\nB: 1\r\n"));
		}

		[Fact]
		public void RequestLogMasksALastPasswordAndTakesBracedHeaders()
		{
			var http = NewInstance();
			http.CustomLogging = HTTPLogging.ReqHeaders;
			http.Headers.Add("X-Note", "{x}");
			Assert.Equal("hello", http.GET(_url + "text?user=a&password=secret"));
			// Request-header logging and a braced header value do not stop the request, and LogURL
			// keeps the URL but replaces the trailing password value with asterisks.
			Assert.Equal(_url + "text?user=a&password=******", http.LogURL);
		}

		[Fact]
		public void MultipartBodyPostsItsParts()
		{
			var content = new MultipartFormDataContent();
			content.AddRange(new[] {
				new MultipartContent("note", null, null, Encoding.UTF8.GetBytes("first line\r\nsecond")),
				new MultipartContent("log", "app.log", "application/octet-stream", new byte[] { 0x41, 0x00, 0xFF, 0x42 }),
			});
			var http = NewInstance();
			http.ContentType = content.ContentType;
			// The text part comes back with an empty filename, and the four binary bytes return as
			// the Latin-1 chars A, NUL, ÿ and B, showing they were sent unchanged.
			Assert.Equal("note::first line\r\nsecond\nlog:app.log:A\0\u00FFB", http.POST(_url + "multipart", content.ToBinary()));
		}
	}
}
