// Stand-in for the part of Apache.NMS / Apache.NMS.ActiveMQ that MessageActions.SendMessageToActiveMq calls;
// Apache.NMS is not served here. Instead of OpenWire it speaks STOMP 1.2 over TCP to the broker's STOMP
// connector (tcp://host:61613 by default), and waits for the broker's RECEIPT so each send is confirmed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Apache.NMS
{
    public interface IConnection : IDisposable
    {
        TimeSpan RequestTimeout { get; set; }
        void Start();
        ISession CreateSession();
        void Close();
    }

    public interface ISession : IDisposable
    {
        IMessageProducer CreateProducer(IDestination destination);
        ITextMessage CreateTextMessage(string text);
    }

    public interface IDestination
    {
    }

    public interface IMessageProducer : IDisposable
    {
        void Send(IDestination destination, IMessage message);
    }

    public interface IPrimitiveMap
    {
        void SetString(string key, string value);
    }

    public interface IMessage
    {
        string NMSCorrelationID { get; set; }
        IPrimitiveMap Properties { get; }
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; set; }
    }

    /// <summary>
    /// A queue or topic, held as its STOMP destination ("/queue/name" or "/topic/name").
    /// </summary>
    internal class StompDestination : IDestination
    {
        public StompDestination(string stompName)
        {
            StompName = stompName;
        }

        public string StompName { get; }

        public override string ToString() => StompName;
    }

    /// <summary>
    /// String properties in the order they were first set; each is sent as a STOMP header.
    /// </summary>
    internal class PrimitiveMap : IPrimitiveMap
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public void SetString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("A message property needs a name.", nameof(key));
            }
            int index = _entries.FindIndex(e => e.Key == key);
            var entry = new KeyValuePair<string, string>(key, value ?? "");
            if (index >= 0)
            {
                _entries[index] = entry;
            }
            else
            {
                _entries.Add(entry);
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Entries => _entries;
    }

    internal class TextMessage : ITextMessage
    {
        private readonly PrimitiveMap _properties = new PrimitiveMap();

        public TextMessage(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public string NMSCorrelationID { get; set; }

        public IPrimitiveMap Properties => _properties;
    }

    /// <summary>
    /// One STOMP 1.2 frame: COMMAND, headers (first occurrence wins), body.
    /// </summary>
    internal class StompFrame
    {
        public StompFrame(string command)
        {
            Command = command;
        }

        public string Command { get; }

        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        public byte[] Body { get; set; } = new byte[0];

        public StompFrame Add(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public string Get(string name)
        {
            foreach (var header in Headers)
            {
                if (header.Key == name)
                {
                    return header.Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A STOMP 1.2 session on one TCP connection: CONNECT on Start, SEND with receipt, DISCONNECT on Close.
    /// </summary>
    internal class StompConnection : IConnection
    {
        private const int MaxFrameBytes = 16 * 1024 * 1024;
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly string _host;
        private readonly int _port;
        private readonly string _login;
        private readonly string _passcode;
        private TcpClient _client;
        private NetworkStream _stream;
        private readonly byte[] _buffer = new byte[8192];
        private int _bufferPos;
        private int _bufferLen;
        private int _receiptCounter;

        public StompConnection(string host, int port, string login, string passcode)
        {
            _host = host;
            _port = port;
            _login = login;
            _passcode = passcode;
        }

        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(30);

        private string BrokerAddress => $"tcp://{_host}:{_port}";

        public void Start()
        {
            if (_stream != null)
            {
                return;
            }
            var deadline = Stopwatch.StartNew();
            var client = new TcpClient();
            try
            {
                var connect = client.ConnectAsync(_host, _port);
                if (!connect.Wait(TimeoutMs(deadline)))
                {
                    throw new TimeoutException($"Timed out after {RequestTimeout.TotalSeconds:0.#} s connecting to the ActiveMQ broker at {BrokerAddress}.");
                }
            }
            catch (AggregateException e)
            {
                client.Close();
                var inner = e.GetBaseException();
                throw new IOException($"Could not connect to the ActiveMQ broker at {BrokerAddress}: {inner.Message}", inner);
            }
            catch
            {
                client.Close();
                throw;
            }
            _client = client;
            _stream = client.GetStream();
            _bufferPos = _bufferLen = 0;

            try
            {
                var connectFrame = new StompFrame("CONNECT")
                    .Add("accept-version", "1.2")
                    .Add("host", _host)
                    .Add("heart-beat", "0,0");
                if (!string.IsNullOrEmpty(_login))
                {
                    // CONNECT headers are not escaped in STOMP 1.2, so they cannot carry line breaks.
                    if (HasLineBreak(_login) || HasLineBreak(_passcode))
                    {
                        throw new ArgumentException("The ActiveMQ user name and password cannot contain line breaks.");
                    }
                    connectFrame.Add("login", _login).Add("passcode", _passcode ?? "");
                }
                WriteFrame(connectFrame, escapeHeaders: false);

                var reply = ReadFrame(deadline, "CONNECT");
                if (reply.Command == "ERROR")
                {
                    throw BrokerError(reply, "refused the connection");
                }
                if (reply.Command != "CONNECTED")
                {
                    throw new IOException($"The server at {BrokerAddress} did not answer CONNECT as a STOMP broker (got \"{Shorten(reply.Command)}\"); is this the broker's STOMP port?");
                }
            }
            catch
            {
                CloseSocket();
                throw;
            }
        }

        public ISession CreateSession()
        {
            return new StompSession(this);
        }

        public void Close()
        {
            if (_stream == null)
            {
                return;
            }
            try
            {
                string receipt = NextReceiptId("disconnect");
                WriteFrame(new StompFrame("DISCONNECT").Add("receipt", receipt), escapeHeaders: true);
                // Best effort: the broker answers with a RECEIPT before it closes its end.
                var deadline = Stopwatch.StartNew();
                StompFrame reply;
                do
                {
                    reply = ReadFrame(deadline, "DISCONNECT");
                }
                while (reply.Command == "RECEIPT" && reply.Get("receipt-id") != receipt);
            }
            catch (Exception)
            {
                // The messages sent were already confirmed; a failed goodbye changes nothing.
            }
            finally
            {
                CloseSocket();
            }
        }

        public void Dispose()
        {
            Close();
        }

        internal void SendText(string destination, ITextMessage message)
        {
            // Here a Send before Start throws; in Apache.NMS.ActiveMQ a producer can send without
            // Start, which only governs delivery to consumers.
            if (_stream == null)
            {
                throw new InvalidOperationException("The connection to the ActiveMQ broker is not started (call Start first) or has been closed.");
            }
            byte[] body = Utf8.GetBytes(message.Text ?? "");
            string receipt = NextReceiptId("send");
            var frame = new StompFrame("SEND")
                .Add("destination", destination)
                .Add("content-type", "text/plain;charset=utf-8")
                .Add("content-length", body.Length.ToString())
                // ActiveMQ turns a frame with content-length into a BytesMessage unless told otherwise.
                .Add("amq-msg-type", "text")
                .Add("persistent", "true")
                .Add("receipt", receipt);
            if (!string.IsNullOrEmpty(message.NMSCorrelationID))
            {
                frame.Add("correlation-id", message.NMSCorrelationID);
            }
            // Message properties go out as plain STOMP headers after the fixed ones, unlike
            // Apache.NMS where they stay separate from headers. Because STOMP 1.2 keeps the first
            // of repeated headers, a property named destination, persistent or correlation-id
            // cannot override the value set above.
            if (message.Properties is PrimitiveMap properties)
            {
                foreach (var property in properties.Entries)
                {
                    frame.Add(property.Key, property.Value);
                }
            }
            frame.Body = body;

            var deadline = Stopwatch.StartNew();
            WriteFrame(frame, escapeHeaders: true);
            while (true)
            {
                var reply = ReadFrame(deadline, "SEND to " + destination);
                if (reply.Command == "ERROR")
                {
                    CloseSocket();
                    throw BrokerError(reply, "rejected the message for " + destination);
                }
                if (reply.Command == "RECEIPT" && reply.Get("receipt-id") == receipt)
                {
                    return;
                }
            }
        }

        private string NextReceiptId(string what)
        {
            _receiptCounter++;
            return $"{what}-{_receiptCounter}";
        }

        private Exception BrokerError(StompFrame error, string what)
        {
            string message = error.Get("message");
            if (string.IsNullOrWhiteSpace(message))
            {
                message = Utf8.GetString(error.Body).Trim();
            }
            return new IOException($"The ActiveMQ broker at {BrokerAddress} {what}: {message}");
        }

        private void CloseSocket()
        {
            _stream?.Dispose();
            _client?.Close();
            _stream = null;
            _client = null;
        }

        private int TimeoutMs(Stopwatch deadline)
        {
            double left = RequestTimeout.TotalMilliseconds - deadline.Elapsed.TotalMilliseconds;
            if (left <= 0)
            {
                return 0;
            }
            return left >= int.MaxValue ? int.MaxValue : Math.Max(1, (int)left);
        }

        private static bool HasLineBreak(string s) => s != null && (s.IndexOf('\n') >= 0 || s.IndexOf('\r') >= 0);

        private static string Shorten(string s)
        {
            var printable = new StringBuilder();
            foreach (char c in s)
            {
                printable.Append(char.IsControl(c) ? '?' : c);
                if (printable.Length >= 40)
                {
                    break;
                }
            }
            return printable.ToString();
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0)
            {
                return s;
            }
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char next = s[++i];
                    switch (next)
                    {
                        case 'r': sb.Append('\r'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'c': sb.Append(':'); break;
                        case '\\': sb.Append('\\'); break;
                        default: sb.Append('\\').Append(next); break;
                    }
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        private void WriteFrame(StompFrame frame, bool escapeHeaders)
        {
            var head = new StringBuilder();
            head.Append(frame.Command).Append('\n');
            foreach (var header in frame.Headers)
            {
                string name = escapeHeaders ? Escape(header.Key) : header.Key;
                string value = escapeHeaders ? Escape(header.Value ?? "") : header.Value ?? "";
                head.Append(name).Append(':').Append(value).Append('\n');
            }
            head.Append('\n');
            byte[] headBytes = Utf8.GetBytes(head.ToString());
            var bytes = new byte[headBytes.Length + frame.Body.Length + 1];
            Buffer.BlockCopy(headBytes, 0, bytes, 0, headBytes.Length);
            Buffer.BlockCopy(frame.Body, 0, bytes, headBytes.Length, frame.Body.Length);
            bytes[bytes.Length - 1] = 0;
            try
            {
                _stream.Write(bytes, 0, bytes.Length);
                _stream.Flush();
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                CloseSocket();
                throw new IOException($"Lost the connection to the ActiveMQ broker at {BrokerAddress} while sending {frame.Command}: {e.Message}", e);
            }
        }

        private StompFrame ReadFrame(Stopwatch deadline, string waitingFor)
        {
            // Line breaks between frames are heart-beats.
            int b;
            do
            {
                b = ReadByte(deadline, waitingFor);
            }
            while (b == '\n' || b == '\r');

            string command = ReadLine(b, deadline, waitingFor);
            var frame = new StompFrame(command);
            bool escaped = command != "CONNECTED";
            while (true)
            {
                string line = ReadLine(ReadByte(deadline, waitingFor), deadline, waitingFor);
                if (line.Length == 0)
                {
                    break;
                }
                int colon = line.IndexOf(':');
                string name = colon < 0 ? line : line.Substring(0, colon);
                string value = colon < 0 ? "" : line.Substring(colon + 1);
                frame.Add(escaped ? Unescape(name) : name, escaped ? Unescape(value) : value);
            }

            var body = new MemoryStream();
            if (int.TryParse(frame.Get("content-length"), out int length) && length >= 0 && length <= MaxFrameBytes)
            {
                for (int i = 0; i < length; i++)
                {
                    body.WriteByte((byte)ReadByte(deadline, waitingFor));
                }
                ReadByte(deadline, waitingFor); // the closing NUL
            }
            else
            {
                while ((b = ReadByte(deadline, waitingFor)) != 0)
                {
                    body.WriteByte((byte)b);
                    if (body.Length > MaxFrameBytes)
                    {
                        throw new IOException($"The server at {BrokerAddress} sent an over-long frame; is this the broker's STOMP port?");
                    }
                }
            }
            frame.Body = body.ToArray();
            return frame;
        }

        private string ReadLine(int first, Stopwatch deadline, string waitingFor)
        {
            var line = new MemoryStream();
            int b = first;
            while (b != '\n')
            {
                line.WriteByte((byte)b);
                if (line.Length > MaxFrameBytes)
                {
                    throw new IOException($"The server at {BrokerAddress} sent an over-long line; is this the broker's STOMP port?");
                }
                b = ReadByte(deadline, waitingFor);
            }
            byte[] bytes = line.ToArray();
            int count = bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length;
            return Utf8.GetString(bytes, 0, count);
        }

        private int ReadByte(Stopwatch deadline, string waitingFor)
        {
            if (_bufferPos < _bufferLen)
            {
                return _buffer[_bufferPos++];
            }
            if (_stream == null)
            {
                throw new IOException($"The connection to the ActiveMQ broker at {BrokerAddress} is closed.");
            }
            int timeout = TimeoutMs(deadline);
            if (timeout == 0)
            {
                throw new TimeoutException($"No answer from the ActiveMQ broker at {BrokerAddress} to {waitingFor} within {RequestTimeout.TotalSeconds:0.#} s.");
            }
            int read;
            try
            {
                _client.ReceiveTimeout = timeout;
                read = _stream.Read(_buffer, 0, _buffer.Length);
            }
            // .NET reports a receive timeout as TimedOut, Mono as WouldBlock.
            catch (IOException e) when (e.InnerException is SocketException se
                && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                CloseSocket();
                throw new TimeoutException($"No answer from the ActiveMQ broker at {BrokerAddress} to {waitingFor} within {RequestTimeout.TotalSeconds:0.#} s.", e);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                CloseSocket();
                throw new IOException($"Lost the connection to the ActiveMQ broker at {BrokerAddress} while waiting for the answer to {waitingFor}: {e.Message}", e);
            }
            if (read <= 0)
            {
                CloseSocket();
                string hint = waitingFor == "CONNECT" ? "; is this the broker's STOMP port?" : ".";
                throw new IOException($"The ActiveMQ broker at {BrokerAddress} closed the connection while we waited for the answer to {waitingFor}{hint}");
            }
            _bufferPos = 1;
            _bufferLen = read;
            return _buffer[0];
        }
    }

    internal class StompSession : ISession
    {
        private readonly StompConnection _connection;

        public StompSession(StompConnection connection)
        {
            _connection = connection;
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            // The destination argument is ignored in this stub: unlike an Apache.NMS producer,
            // this one is not bound to it, so every Send must pass its own destination.
            return new StompProducer(_connection);
        }

        public ITextMessage CreateTextMessage(string text)
        {
            return new TextMessage(text);
        }

        /// <summary>
        /// Does nothing in this stub, whereas disposing an Apache.NMS session closes it; the socket
        /// stays open until StompConnection.Close or Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class StompProducer : IMessageProducer
    {
        private readonly StompConnection _connection;

        public StompProducer(StompConnection connection)
        {
            _connection = connection;
        }

        public void Send(IDestination destination, IMessage message)
        {
            // Only destinations from SessionUtil.GetDestination and text messages are accepted
            // here, whereas Apache.NMS producers also send other IMessage kinds such as bytes or
            // map messages.
            if (!(destination is StompDestination stompDestination))
            {
                throw new ArgumentException("The destination must come from SessionUtil.GetDestination.", nameof(destination));
            }
            if (!(message is ITextMessage textMessage))
            {
                throw new ArgumentException("Only text messages can be sent.", nameof(message));
            }
            _connection.SendText(stompDestination.StompName, textMessage);
        }

        public void Dispose()
        {
        }
    }
}

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory
    {
        private const int DefaultStompPort = 61613;

        private readonly Uri _brokerUri;

        public ConnectionFactory(Uri brokerUri)
        {
            _brokerUri = brokerUri ?? throw new ArgumentNullException(nameof(brokerUri));
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public IConnection CreateConnection()
        {
            string host = _brokerUri.DnsSafeHost;
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentException($"The broker address \"{_brokerUri}\" has no host; expected e.g. tcp://localhost:{DefaultStompPort}.");
            }
            // A tcp URI has no scheme default, so System.Uri gives -1 for a missing port and the
            // STOMP port 61613 is used. Apache.NMS.ActiveMQ would default to OpenWire on 61616,
            // and a URI that names 61616 reaches that connector here, so CONNECT gets no CONNECTED
            // reply.
            int port = _brokerUri.Port > 0 ? _brokerUri.Port : DefaultStompPort;
            return new StompConnection(host, port, UserName, Password);
        }
    }
}

namespace Apache.NMS.Util
{
    public static class SessionUtil
    {
        /// <summary>
        /// "Topic" (by enum member name) gives /topic/name; anything else gives /queue/name.
        /// </summary>
        public static IDestination GetDestination(ISession session, string destinationName, Enum defaultType)
        {
            if (string.IsNullOrWhiteSpace(destinationName))
            {
                throw new ArgumentException("The ActiveMQ destination name is empty.", nameof(destinationName));
            }
            bool topic = defaultType != null && string.Equals(defaultType.ToString(), "Topic", StringComparison.OrdinalIgnoreCase);
            return new StompDestination((topic ? "/topic/" : "/queue/") + destinationName);
        }
    }
}
