/*
 * Serves a small HTTP/1.1 endpoint on the loopback address, one request per connection, for a page
 * open in the browser. Start binds a TcpListener and starts a background thread that accepts
 * clients and queues each one onto the thread pool. There, Serve reads one request, Route picks a
 * handler, and Write sends one close-framed reply. Route checks the Origin header before anything
 * else, then answers preflights and dispatches GET and POST paths to handlers. The handlers check
 * the pairing token, parse the JSON body and call the delegates the host assigns, turning their
 * exceptions into JSON refusals with a status code. Start, Stop and the accept thread share
 * _listener and the volatile _stopping flag.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// The listening side of the plugin: it accepts connections from the browser the user has
    /// open and hands them to the handlers wired in by the SAP2000 connector.
    ///
    /// Built by hand on a <see cref="TcpListener"/>. Replies are close-framed (`Connection: close`)
    /// and carry their length, and the reader reads exactly `Content-Length` bytes on the way in.
    /// </summary>
    public sealed class BridgeServer : IDisposable
    {
        /// <summary>
        /// Sent back as the Version field of every /health reply.
        /// </summary>
        public const string Version = "2.11.0";

        // Oversize requests are refused rather than read, so a bad sender cannot make the
        // plugin hold unbounded memory.
        private const int MaxHeaderBytes = 32 * 1024;
        /// <summary>
        /// 64 MiB. A Content-Length above this, or below zero, makes Read return null, and the
        /// connection is closed with no reply.
        /// </summary>
        private const int MaxBodyBytes = 64 * 1024 * 1024;

        /// <summary>
        /// Supplies the port, allowed origins, pairing token and host; it is required non-null and
        /// read on every request.
        /// </summary>
        private readonly Settings _settings;
        /// <summary>
        /// Null before Start, after Stop and after a failed Start; Running is derived from it.
        /// </summary>
        private TcpListener _listener;
        private Thread _accepting;
        /// <summary>
        /// Volatile because Start and Stop write it on the caller's thread while AcceptLoop reads
        /// it on its own thread.
        /// </summary>
        private volatile bool _stopping;
        /// <summary>
        /// Holds the port actually bound, or 0 when not running. It differs from the settings when
        /// those ask for port 0, where the OS chooses a free port and Port reports that one.
        /// </summary>
        private int _boundPort;

        public BridgeServer( Settings settings )
        {
            _settings = settings ?? throw new ArgumentNullException( nameof( settings ) );
        }

        /// <summary>Writes one line for the user, e.g. "Read 412 joints".</summary>
        public event Action<string> Note;

        /// <summary>An origin that was refused, for the user to see.</summary>
        public event Action<string> OriginRefused;

        /// <summary>
        /// Each handler runs on a thread-pool thread, one per connection, so two requests can call
        /// handlers at the same time. Unset build, update, read and analyze handlers give 503,
        /// unset table, tables and structure handlers give 404, and an unset health handler gives
        /// an empty HealthSap.
        /// </summary>
        public Func<BuildRequest, BuildReply> OnBuild { get; set; }
        public Func<UpdateRequest, UpdateReply> OnUpdate { get; set; }
        public Func<SapSnapshot> OnRead { get; set; }
        public Func<AnalyzeRequest, SapResults> OnAnalyze { get; set; }
        public Func<HealthSap> OnHealth { get; set; }
        public Func<TableRequest, TableReply> OnTable { get; set; }
        public Func<string, TablesReply> OnTables { get; set; }
        /// <summary>
        /// The bool is the design flag taken from ?design= on /structure; it is true unless that
        /// value is exactly "0".
        /// </summary>
        public Func<bool, object> OnStructure { get; set; }

        /// <summary>What this copy is running in, for who is asking.</summary>
        public HostInfo Host => _settings.Host ?? HostInfo.Sap2000;

        /// <summary>
        /// Asked before a live change is applied. While this answers true, changes sent from
        /// the browser are refused.
        /// </summary>
        public Func<bool> LivePaused { get; set; }

        /// <summary>
        /// False once Stop has set the flag, even if the accept thread has not finished yet.
        /// </summary>
        public bool Running => _listener != null && !_stopping;
        /// <summary>
        /// Before Start, or after Stop, this falls back to the configured port.
        /// </summary>
        public int Port => _boundPort > 0 ? _boundPort : _settings.Port;

        /// <summary>Starts listening. Returns an error message, or null on success.</summary>
        public string Start()
        {
            // Calling Start while running does nothing and reports success.
            if ( Running ) return null;
            // Cleared so that a server stopped earlier can be started again.
            _stopping = false;
            try
            {
                // Binds only the loopback address, so only processes on this machine can connect.
                _listener = new TcpListener( IPAddress.Loopback, _settings.Port );
                _listener.Start();
                // Read back from the endpoint, because a configured port of 0 leaves the OS to
                // choose one.
                _boundPort = ( (IPEndPoint) _listener.LocalEndpoint ).Port;
            }
            catch ( SocketException ex )
            {
                _listener = null;
                // Only "address in use" gets a message written for the user; other socket errors
                // pass their own text through.
                return ex.SocketErrorCode == SocketError.AddressAlreadyInUse
                    ? $"Port {_settings.Port} is already taken. Another copy of this plugin may be listening, or the old Python bridge is still running. Close it, or change the port."
                    : ex.Message;
            }
            catch ( Exception ex )
            {
                _listener = null;
                return ex.Message;
            }

            // A background thread does not keep the process alive when the host exits.
            _accepting = new Thread( AcceptLoop ) { IsBackground = true, Name = "torbelio-bridge" };
            _accepting.Start();
            return null;
        }

        public void Stop()
        {
            // The flag is set before the listener stops. The AcceptTcpClient failure that follows
            // is then treated as shutdown instead of being retried.
            _stopping = true;
            // Errors from stopping are swallowed, so Stop can be called repeatedly or before
            // Start. It does not wait for the accept thread or for requests in flight.
            try { _listener?.Stop(); } catch { }
            _listener = null;
            _boundPort = 0;
        }

        public void Dispose() => Stop();

        private void AcceptLoop()
        {
            while ( !_stopping )
            {
                TcpClient client;
                // Blocks until a client connects. If Stop has already nulled _listener, the
                // resulting NullReferenceException lands in the same catch, and the flag ends the
                // loop.
                try { client = _listener.AcceptTcpClient(); }
                catch
                {
                    if ( _stopping ) break;
                    // While not stopping, a failed accept is dropped and the loop waits for the
                    // next client.
                    continue;
                }
                // Each connection is served off this thread so a slow request does not hold up
                // accepting; how many run at once is left to the thread pool.
                ThreadPool.QueueUserWorkItem( _ => Serve( client ) );
            }
        }

        private void Serve( TcpClient client )
        {
            try
            {
                // Disposing the client and stream on every exit closes the socket, which is what
                // ends each reply under Connection: close.
                using ( client )
                using ( var stream = client.GetStream() )
                {
                    // Reading and replying have no deadline of their own, so a connection that
                    // stops talking - a half-open socket, a client that goes away - would hold
                    // this thread indefinitely.
                    stream.ReadTimeout = 30_000;
                    stream.WriteTimeout = 30_000;

                    // Null means the peer closed early, the headers passed the size cap, the
                    // request line was malformed or Content-Length was out of range; the
                    // connection is then closed unanswered.
                    var request = Read( stream );
                    if ( request == null ) return;

                    // Route builds the whole reply, body included, before Write sends anything.
                    var reply = Route( request );
                    Write( stream, reply );
                }
            }
            catch
            {
                // A client that hung up mid-reply costs nothing; the next request still works.
            }
        }

        // ------------------------------------------------------------------ wire reading

        private sealed class Request
        {
            public string Method = "";
            public string Path = "";
            /// <summary>
            /// Header names match without regard to case, and a repeated header keeps the last
            /// value read.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
            public string Body = "";

            /// <summary>
            /// Returns null when the header is absent.
            /// </summary>
            public string Header( string name ) => Headers.TryGetValue( name, out var v ) ? v : null;
        }

        private static Request Read( System.IO.Stream stream )
        {
            // Headers first, so the body can be read to exactly its declared length.
            var buffer = new List<byte>( 8192 );
            // One 4096-byte buffer is reused for both the header reads and the body reads.
            var chunk = new byte[4096];
            int headerEnd = -1;

            while ( headerEnd < 0 )
            {
                int read = stream.Read( chunk, 0, chunk.Length );
                // The peer closed or sent nothing before the headers were complete.
                if ( read <= 0 ) return null;
                buffer.AddRange( new ArraySegment<byte>( chunk, 0, read ) );

                headerEnd = FindBlankLine( buffer );
                // The cap is checked after each chunk and only while no blank line has been found,
                // so the buffer can grow up to one chunk past 32 KiB before the request is
                // refused.
                if ( headerEnd < 0 && buffer.Count > MaxHeaderBytes )
                    return null;
            }

            // The head stops before the blank line. ASCII decoding turns any byte above 127 into
            // '?'.
            string head = Encoding.ASCII.GetString( buffer.ToArray(), 0, headerEnd );
            // Only CRLF separates lines, so a head using bare LF stays as one line, and its
            // headers are not read.
            var lines = head.Split( new[] { "\r\n" }, StringSplitOptions.None );
            if ( lines.Length == 0 ) return null;

            var request = new Request();
            // "POST /build HTTP/1.1" splits into the method, the path and the version; the version
            // is never checked.
            var first = lines[0].Split( ' ' );
            // This catches, for example, a stream that starts with the blank line, where the first
            // line is empty.
            if ( first.Length < 2 ) return null;
            request.Method = first[0].ToUpperInvariant();
            request.Path = first[1];

            for ( int i = 1; i < lines.Length; i++ )
            {
                int colon = lines[i].IndexOf( ':' );
                // A line with no colon, or one starting with a colon, is skipped.
                if ( colon <= 0 ) continue;
                request.Headers[lines[i].Substring( 0, colon ).Trim()] = lines[i].Substring( colon + 1 ).Trim();
            }

            // headerEnd is the index of the first CR of CRLFCRLF. For "GET / HTTP/1.1\r\nA:
            // b\r\n\r\n", headerEnd is 20 and the body starts at 24.
            int bodyStart = headerEnd + 4;
            int contentLength = 0;
            // A missing header reads as "0". A value that does not parse also leaves 0, so the
            // request is treated as having no body.
            int.TryParse( request.Header( "Content-Length" ) ?? "0", out contentLength );
            if ( contentLength < 0 || contentLength > MaxBodyBytes ) return null;

            var body = new List<byte>( contentLength );
            // Bytes that arrived in the same chunk as the end of the head belong to the body. At
            // most contentLength of them are taken, and any extra bytes are ignored.
            for ( int i = bodyStart; i < buffer.Count && body.Count < contentLength; i++ )
                body.Add( buffer[i] );

            while ( body.Count < contentLength )
            {
                // Reads never ask for more than what remains of the declared length.
                int want = Math.Min( chunk.Length, contentLength - body.Count );
                int read = stream.Read( chunk, 0, want );
                // If the peer closes early, the body stays short and is decoded as it is. A read
                // timeout throws instead, and Serve swallows it.
                if ( read <= 0 ) break;
                body.AddRange( new ArraySegment<byte>( chunk, 0, read ) );
            }

            // The body is decoded as UTF-8 whatever Content-Type says.
            request.Body = Encoding.UTF8.GetString( body.ToArray() );
            return request;
        }

        private static int FindBlankLine( List<byte> buffer )
        {
            // Keeping i + 3 inside the list keeps the four-byte window in range. The scan restarts
            // from the start on each call, and the header cap bounds that work.
            for ( int i = 0; i + 3 < buffer.Count; i++ )
            {
                if ( buffer[i] == '\r' && buffer[i + 1] == '\n' && buffer[i + 2] == '\r' && buffer[i + 3] == '\n' )
                    return i;
            }
            // -1 means the head is not complete yet.
            return -1;
        }

        // ------------------------------------------------------------------ wire writing

        private sealed class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            /// <summary>
            /// With an empty body, Write sends only the head.
            /// </summary>
            public byte[] Body = new byte[0];
            /// <summary>
            /// These are filled by Security.AddCors and sent after the fixed headers.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
        }

        private static void Write( System.IO.Stream stream, Reply reply )
        {
            var head = new StringBuilder();
            head.Append( "HTTP/1.1 " ).Append( reply.Status ).Append( ' ' ).Append( Reason( reply.Status ) ).Append( "\r\n" );
            head.Append( "Content-Type: " ).Append( reply.ContentType ).Append( "\r\n" );
            // The count is in bytes, since the body is already encoded.
            head.Append( "Content-Length: " ).Append( reply.Body.Length ).Append( "\r\n" );
            head.Append( "Cache-Control: no-store\r\n" );
            // Serve closes the socket right after this reply, which matches the header.
            head.Append( "Connection: close\r\n" );
            // A key that repeats one of the fixed headers above would be sent twice.
            foreach ( var kv in reply.Headers )
                head.Append( kv.Key ).Append( ": " ).Append( kv.Value ).Append( "\r\n" );
            head.Append( "\r\n" );

            // Any non-ASCII character in a header value is encoded as '?'.
            byte[] headBytes = Encoding.ASCII.GetBytes( head.ToString() );
            stream.Write( headBytes, 0, headBytes.Length );
            if ( reply.Body.Length > 0 ) stream.Write( reply.Body, 0, reply.Body.Length );
            // Flushes before Serve disposes the stream.
            stream.Flush();
        }

        private static string Reason( int status )
        {
            switch ( status )
            {
                case 200: return "OK";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 409: return "Conflict";
                case 500: return "Internal Server Error";
                case 503: return "Service Unavailable";
                // Codes not listed fall back to the text "OK" after their own number.
                default: return "OK";
            }
        }

        // ------------------------------------------------------------------ routing

        private Reply Route( Request request )
        {
            string origin = request.Header( "Origin" );
            // The origin is checked before the method or path, so it applies to preflights and the
            // home page too.
            OriginVerdict verdict = Security.CheckOrigin( origin, _settings.Origins );
            if ( verdict == OriginVerdict.Refused )
            {
                OriginRefused?.Invoke( origin );
                // A refused origin gets no CORS headers, since cors is passed as null.
                return Json( 403, new Refusal( Refusal.Origin, $"This website is not in the allowed list. Open the Torbelio Link window in {Host.Name} and add {origin}." ), null );
            }
            // The origin is echoed back only when the verdict is Allowed; otherwise handlers pass
            // null to AddCors.
            string cors = verdict == OriginVerdict.Allowed ? origin : null;

            // The browser asks permission before sending a token in a header.
            if ( request.Method == "OPTIONS" )
            {
                // No token is checked here; the reply carries only the CORS headers and an empty
                // body.
                var preflight = new Reply { Status = 204, ContentType = "text/plain" };
                Security.AddCors( preflight.Headers, cors );
                return preflight;
            }

            if ( request.Method == "GET" )
            {
                string path = request.Path;
                string query = "";
                int marker = path.IndexOf( '?' );
                // The path is split at the first '?'. For example, "/tables?q=beam" gives the path
                // "/tables" and the query "q=beam".
                if ( marker >= 0 ) { query = path.Substring( marker + 1 ); path = path.Substring( 0, marker ); }
                // Matching is exact and case-sensitive, so "/health/" gets 404.
                switch ( path )
                {
                    case "/":
                    case "/index.html": return Home( cors );
                    case "/health": return HealthReply( cors );
                    case "/model": return Model( request, cors );
                    case "/tables": return TableList( request, Query( query, "q" ), cors );
                    // "/structure" gives Query "", which is not "0", so design is true;
                    // "/structure?design=0" gives false.
                    case "/structure": return Structure( request, Query( query, "design" ) != "0", cors );
                    default: return Json( 404, new Refusal( Refusal.NotFound, "No such address." ), cors );
                }
            }

            // A POST path is compared whole, query included, so "/build?x=1" falls through to 404.
            if ( request.Method == "POST" && request.Path == "/build" ) return Build( request, cors );
            if ( request.Method == "POST" && request.Path == "/update" ) return Update( request, cors );
            if ( request.Method == "POST" && request.Path == "/analyze" ) return Analyze( request, cors );
            if ( request.Method == "POST" && request.Path == "/table" ) return Table( request, cors );

            // Any method other than OPTIONS, GET and POST also ends here.
            return Json( 404, new Refusal( Refusal.NotFound, "No such address." ), cors );
        }

        /// <summary>One value from a query string, by name. Takes what follows the first '=' whole,
        /// so a value that itself carries '=' is not cut short.</summary>
        private static string Query( string query, string name )
        {
            // A null query counts as empty, and the first pair whose key matches wins.
            foreach ( var pair in ( query ?? "" ).Split( '&' ) )
            {
                int equals = pair.IndexOf( '=' );
                // Keys are unescaped without turning '+' into a space.
                string k = System.Uri.UnescapeDataString( equals < 0 ? pair : pair.Substring( 0, equals ) );
                // "q=steel+beam%3D2" gives "steel beam=2"; a bare "q" with no '=' gives "".
                if ( string.Equals( k, name, StringComparison.Ordinal ) )
                    return equals < 0 ? "" : System.Uri.UnescapeDataString( pair.Substring( equals + 1 ).Replace( '+', ' ' ) );
            }
            // A missing key gives "", the same as a key with an empty value.
            return "";
        }

        private Reply WrongCode( string cors ) => Json( 403, new Refusal(
            Refusal.PairingCode,
            $"Wrong pairing code, or none sent. The code is shown in the Torbelio Link window inside {Host.Name}." ), cors );

        private Reply NotConnected( string cors ) => Json( 503, new Refusal(
            Refusal.Sap2000,
            $"The plugin is listening but is not connected to {Host.Name}." ), cors );

        /// <summary>Reads one table off the database.</summary>
        private Reply Table( Request request, string cors )
        {
            // The token is checked before the body is parsed, so an unpaired caller gets 403
            // rather than a body error.
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) ) return WrongCode( cors );

            TableRequest tq;
            try
            {
                // Every exception thrown inside this try becomes a 400 carrying its message.
                if ( string.IsNullOrWhiteSpace( request.Body ) ) throw new Exception( "no body" );
                tq = Wire.Read<TableRequest>( request.Body );
                // A null result from Wire.Read and a blank Key both end here.
                if ( string.IsNullOrWhiteSpace( tq?.Key ) ) throw new Exception( "no table key in the body" );
            }
            catch ( Exception ex ) { return Json( 400, new Refusal( Refusal.Body, ex.Message ), cors ); }

            // An unset OnTable answers 404, not 503.
            if ( OnTable == null ) return Json( 404, new Refusal( Refusal.NotFound, $"{Host.Name} has no database tables this plugin can read." ), cors );
            try
            {
                var reply = OnTable( tq );
                // The row count shows as 0 when the reply or its Total is null.
                Note?.Invoke( $"read the table «{tq.Key}» - {reply?.Total ?? 0} rows" );
                return Json( 200, reply, cors );
            }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Read, ex.Message ), cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Read, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        /// <summary>Lists the tables the engine offers.</summary>
        private Reply TableList( Request request, string filter, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) ) return WrongCode( cors );
            if ( OnTables == null ) return Json( 404, new Refusal( Refusal.NotFound, $"{Host.Name} has no database tables this plugin can read." ), cors );
            // The filter is the ?q= value, or "" when there is none. SapBusy maps to 409 and
            // anything else to 500.
            try { return Json( 200, OnTables( filter ), cors ); }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Read, ex.Message ), cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Read, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        private Reply Structure( Request request, bool design, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) ) return WrongCode( cors );
            // An unset OnStructure answers 404, not 503.
            if ( OnStructure == null )
                return Json( 404, new Refusal( Refusal.NotFound, $"{Host.Name} cannot hand its structure to Revit this way; only ETABS can." ), cors );
            try
            {
                var pkg = OnStructure( design );
                Note?.Invoke( "handed the structure to Revit" + ( design ? ", with the concrete design" : "" ) );
                return Json( 200, pkg, cors );
            }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Read, ex.Message ), cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Read, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        private Reply HealthReply( string cors )
        {
            HealthSap sap;
            // A throwing handler is reported as not attached, with its message as the reason.
            try { sap = OnHealth?.Invoke() ?? new HealthSap(); }
            catch ( Exception ex ) { sap = new HealthSap { Attached = false, Reason = ex.Message }; }

            // The status is 200 even when the engine is not attached, and no token is required.
            return Json( 200, new Health { Version = Version, Program = Host.Name, Sap = sap }, cors );
        }

        private Reply Model( Request request, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) )
                return WrongCode( cors );
            // 503 when no reader is wired.
            if ( OnRead == null ) return NotConnected( cors );

            try
            {
                // A SapBusy here is not singled out, so it comes back as 500 like any other
                // exception.
                var snapshot = OnRead();
                Note?.Invoke( $"read the open model - {snapshot.JointCount} joints, {snapshot.FrameCount} members" );
                return Json( 200, snapshot, cors );
            }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Read, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        private Reply Build( Request request, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) )
                return WrongCode( cors );

            BuildRequest body;
            try
            {
                if ( string.IsNullOrWhiteSpace( request.Body ) ) throw new Exception( "no body" );
                body = Wire.Read<BuildRequest>( request.Body );
                // A null parse result or a missing Model both become 400.
                if ( body?.Model == null ) throw new Exception( "no model in the body" );
            }
            catch ( Exception ex ) { return Json( 400, new Refusal( Refusal.Body, ex.Message ), cors ); }

            // The confirmation is checked after parsing and before the connection check, so a
            // request without it gets 409 even when nothing is connected.
            if ( !body.Confirm )
                return Json( 409, new Refusal( Refusal.Confirm, $"Building replaces the model open in {Host.Name}, and the request did not carry a confirmation." ), cors );
            if ( OnBuild == null ) return NotConnected( cors );

            // Null Joints or Frames lists are counted as 0.
            Note?.Invoke( $"building {body.Model.Title ?? "untitled"} - {body.Model.Joints?.Count ?? 0} joints, {body.Model.Frames?.Count ?? 0} frames" );
            try
            {
                // SapBusy maps to 409, BuildFailed to 500 with its Problems list, and anything
                // else to 500 with the exception type name.
                return Json( 200, OnBuild( body ), cors );
            }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Build, ex.Message ), cors ); }
            catch ( BuildFailed ex ) { return Json( 500, new Refusal( Refusal.Build, ex.Message ) { Problems = ex.Problems }, cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Build, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        private Reply Update( Request request, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) )
                return WrongCode( cors );

            UpdateRequest body;
            try
            {
                if ( string.IsNullOrWhiteSpace( request.Body ) ) throw new Exception( "no body" );
                body = Wire.Read<UpdateRequest>( request.Body );
                if ( body?.Patch == null ) throw new Exception( "no patch in the body" );
            }
            catch ( Exception ex ) { return Json( 400, new Refusal( Refusal.Body, ex.Message ), cors ); }

            // Asked before the connection check, and not a confirm flag.
            if ( LivePaused?.Invoke() == true )
                return Json( 409, new Refusal( Refusal.Confirm, $"Live changes are paused in the Torbelio Link window inside {Host.Name}. Untick «Pause live changes» there to let them through." ), cors );
            // Reached only when LivePaused is unset or answered false.
            if ( OnUpdate == null ) return NotConnected( cors );

            Note?.Invoke( $"changing {body.Patch.Title ?? "untitled"} - {body.Patch.Ops?.Count ?? 0} changes" );
            try
            {
                // SapBusy and PatchRefused map to 409, PatchFailed to 500 with its Problems list,
                // and anything else to 500.
                return Json( 200, OnUpdate( body ), cors );
            }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Patch, ex.Message ), cors ); }
            catch ( PatchRefused ex ) { return Json( 409, new Refusal( Refusal.Patch, ex.Message ), cors ); }
            catch ( PatchFailed ex ) { return Json( 500, new Refusal( Refusal.Patch, ex.Message ) { Problems = ex.Problems }, cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Patch, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        private Reply Analyze( Request request, string cors )
        {
            if ( !Security.SameToken( request.Header( "X-Torbelio-Token" ), _settings.Token ) )
                return WrongCode( cors );

            AnalyzeRequest body;
            try
            {
                // An empty body, or one that parses to null, runs with a default AnalyzeRequest,
                // so analyze is the one POST that needs no body.
                body = string.IsNullOrWhiteSpace( request.Body )
                    ? new AnalyzeRequest()
                    : Wire.Read<AnalyzeRequest>( request.Body ) ?? new AnalyzeRequest();
            }
            catch ( Exception ex ) { return Json( 400, new Refusal( Refusal.Body, ex.Message ), cors ); }
            // The body is parsed before the connection check, so a malformed body gets 400 even
            // when nothing is connected.
            if ( OnAnalyze == null ) return NotConnected( cors );

            Note?.Invoke( body.Design ? "analysing and designing the open model" : "analysing the open model" );
            try
            {
                var results = OnAnalyze( body );
                // Frames and Elapsed are read from the results for the note the user sees.
                Note?.Invoke( $"analysis read back - {results.Frames.Count} member results in {results.Elapsed} s" );
                return Json( 200, results, cors );
            }
            catch ( SapBusy ex ) { return Json( 409, new Refusal( Refusal.Read, ex.Message ), cors ); }
            catch ( Exception ex ) { return Json( 500, new Refusal( Refusal.Read, $"{ex.GetType().Name}: {ex.Message}" ), cors ); }
        }

        /// <summary>
        /// The home page needs no token and gets the same CORS treatment as JSON replies.
        /// </summary>
        private Reply Home( string cors )
        {
            var reply = new Reply
            {
                Status = 200,
                ContentType = "text/html; charset=utf-8",
                Body = Encoding.UTF8.GetBytes( HomePage( Host.Name ) ),
            };
            Security.AddCors( reply.Headers, cors );
            return reply;
        }

        private static Reply Json( int status, object payload, string cors )
        {
            // The payload is serialized by Wire.Write and UTF-8 encoded; Content-Type keeps the
            // JSON default.
            var reply = new Reply { Status = status, Body = Encoding.UTF8.GetBytes( Wire.Write( payload ) ) };
            Security.AddCors( reply.Headers, cors );
            return reply;
        }

        /// <summary>
        /// The host name is inserted into the page three times, in both the text and the button
        /// label.
        /// </summary>
        private static string HomePage( string program ) =>
            "<!doctype html><meta charset=utf-8><title>Torbelio Link</title>\n" +
            "<style>body{font:15px/1.6 system-ui,sans-serif;max-width:34rem;margin:4rem auto;padding:0 1rem;color:#1a1a1a}code{background:#f2f0ec;padding:.1rem .3rem;border-radius:3px}</style>\n" +
            "<h1>Torbelio Link</h1>\n" +
            $"<p>This is the Torbelio plugin, running inside {program} on this computer. It lets Torbelio build your frame in the model that is open here.</p>\n" +
            $"<p>There is nothing to do on this page. Go back to Torbelio and press <b>Send to {program}</b>.</p>\n" +
            $"<p>To stop it, close the <b>Torbelio Link</b> window in {program}.</p>";
    }
}
