using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.APIServer
{
	/// <summary>
	/// The API server's transport: a TCP listener on 127.0.0.1, one session per client connection,
	/// one message per line (a JSON object, or XML when it starts with '&lt;'). The clients' lines
	/// go to APICommQueue.InMessage and on to ProcessItem; the replies in APICommQueue.OutMessage go
	/// back to their sessions.
	/// </summary>
	public abstract class APIBaseServer
	{
		private static long _lastSessionID;
		private readonly ConcurrentDictionary<long, Connection> _connections = new ConcurrentDictionary<long, Connection>();
		private TcpListener _listener;
		private CancellationTokenSource _stop;

		private class Connection
		{
			public TcpClient Client;
			public StreamWriter Writer;
			/// <summary>
			/// Whether the client's last message was XML; broadcasts go to it in that format.
			/// </summary>
			public bool IsXML;
		}

		/// <summary>
		/// Listens on 127.0.0.1 at the port and starts the reader, dispatcher
		/// and writer threads.
		/// </summary>
		public void Start(int port)
		{
			_stop = new CancellationTokenSource();
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			StartThread(AcceptLoop, "API accept");
			StartThread(DispatchLoop, "API dispatch");
			StartThread(WriteLoop, "API write");
		}

		/// <summary>
		/// Stops listening and closes every session.
		/// </summary>
		public void Stop()
		{
			_stop.Cancel();
			_listener.Stop();
			foreach (long sessionID in _connections.Keys.ToList())
				CloseSession(sessionID);
		}

		private static void StartThread(ThreadStart work, string name)
		{
			new Thread(work) { IsBackground = true, Name = name }.Start();
		}

		private void AcceptLoop()
		{
			while (!_stop.IsCancellationRequested)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
				{
					return;
				}
				long sessionID = Interlocked.Increment(ref _lastSessionID);
				var connection = new Connection { Client = client, Writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
				_connections[sessionID] = connection;
				OnSessionOpened(sessionID);
				StartThread(() => ReadLoop(sessionID, connection), "API session " + sessionID);
			}
		}

		private void ReadLoop(long sessionID, Connection connection)
		{
			try
			{
				using (var reader = new StreamReader(connection.Client.GetStream(), Encoding.UTF8))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (string.IsNullOrWhiteSpace(line)) continue;
						connection.IsXML = line.TrimStart().StartsWith("<");
						APICommQueue.InMessage.Add(new CommQueueItem(connection.IsXML, sessionID, line, false));
					}
				}
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				// The connection was closed.
			}
			CloseSession(sessionID);
		}

		private void CloseSession(long sessionID)
		{
			if (!_connections.TryRemove(sessionID, out Connection connection)) return;
			connection.Client.Close();
			OnSessionClosed(sessionID);
		}

		private void DispatchLoop()
		{
			try
			{
				foreach (CommQueueItem item in APICommQueue.InMessage.GetConsumingEnumerable(_stop.Token))
					ProcessItem(item);
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void WriteLoop()
		{
			try
			{
				foreach (CommQueueItem item in APICommQueue.OutMessage.GetConsumingEnumerable(_stop.Token))
				{
					if (item.Broadcast)
					{
						foreach (var connection in _connections)
							Send(connection.Key, connection.Value, connection.Value.IsXML ? JSONToXML(item.Message) : item.Message);
					}
					else if (_connections.TryGetValue(item.SessionID, out Connection connection))
						Send(item.SessionID, connection, item.Message);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void Send(long sessionID, Connection connection, string message)
		{
			try
			{
				connection.Writer.WriteLine(message);
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				CloseSession(sessionID);
			}
		}

		/// <summary>
		/// Handles a client's message.
		/// </summary>
		protected abstract void ProcessItem(CommQueueItem item);

		protected virtual void OnSessionOpened(long sessionID)
		{
		}

		protected virtual void OnSessionClosed(long sessionID)
		{
		}

		/// <summary>
		/// Null when the request has every one of the comma-separated parameters, else the text
		/// naming those it lacks.
		/// </summary>
		protected string HasParameters(string names, JObject JSON)
		{
			var missing = names.Split(',').Where(name => JSON[name] == null || JSON[name].Type == JTokenType.Null).ToList();
			return missing.Count == 0 ? null : "Missing parameters: " + string.Join(", ", missing);
		}

		/// <summary>
		/// A reply: the command, "OK" or "fail", the HTTP status code, the message (a text or JSON)
		/// and the request's reqID, with the properties of extra; as XML (a &lt;response&gt;) when isXML.
		/// </summary>
		protected internal string JSONResponse(bool isXML, string cmd, string status, HttpStatusCode code, object message, string reqID, JObject extra = null)
		{
			JObject res = new JObject();
			res["cmd"] = cmd;
			res["status"] = status;
			res["code"] = (int)code;
			res["reqID"] = reqID;
			res["message"] = message as JToken ?? new JValue(message?.ToString());
			if (extra != null) res.Merge(extra);
			string json = res.ToString(Newtonsoft.Json.Formatting.None);
			return isXML ? JSONToXML(json) : json;
		}

		/// <summary>
		/// The JSON object of a request; dates stay the text the client sent.
		/// </summary>
		protected static JObject ParseJSON(string json)
		{
			JObject JSON = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
			if (JSON == null) throw new JsonReaderException("no JSON object");
			return JSON;
		}

		/// <summary>
		/// The JSON as a &lt;response&gt; document; its texts leave out the characters XML cannot
		/// hold (an unset char value is '\0').
		/// </summary>
		protected static string JSONToXML(string json)
		{
			XmlDocument doc = JsonConvert.DeserializeXmlNode(json, "response");
			foreach (XmlNode text in doc.SelectNodes("//text()"))
				text.Value = new string(text.Value.Where(c => XmlConvert.IsXmlChar(c) || char.IsSurrogate(c)).ToArray());
			return doc.OuterXml;
		}

		/// <summary>
		/// The elements under the root of an XML request as a JSON object.
		/// </summary>
		protected static JObject XMLToJSON(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			return ParseJSON(JsonConvert.SerializeXmlNode(doc.DocumentElement, Newtonsoft.Json.Formatting.None, true));
		}
	}
}
