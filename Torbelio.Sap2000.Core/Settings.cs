using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace Torbelio.Sap2000
{
    public static class SaveTo
    {
        // Where a model that has never been saved still needs to go before it
        // can be opened: a file with the host's own extension, in Documents.
        // A model already saved to an existing file needs no path.
        public static string For(ISapAdapter sap, string title)
        {
            string filename = null;
            try { filename = sap.GetModelFilename(); }
            catch { filename = null; }
            // An existing saved file returns "", meaning no path is needed; a check that throws
            // falls through to choosing one.
            try { if(!string.IsNullOrWhiteSpace(filename) && File.Exists(filename)) return ""; } catch { }
            // Documents\Torbelio, or the temp folder when that cannot be created.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Torbelio");
            try { Directory.CreateDirectory(folder); }
            catch { folder = Path.GetTempPath(); }
            // Characters not allowed in a file name become '-', so "Beam/Test" gives "Beam-Test".
            // A title that trims to nothing falls back to a timestamp.
            var stem = string.IsNullOrWhiteSpace(title)
                ? "torbelio-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")
                : new string(title.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c).ToArray()).Trim();
            if(string.IsNullOrEmpty(stem)) stem = "torbelio-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var wanted = HostInfo.Of(sap).Extension;
            var candidate = Path.Combine(folder, stem + wanted);
            // A name already taken gets a timestamp suffix so that it is not reused.
            if(File.Exists(candidate)) candidate = Path.Combine(folder,
                stem + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + wanted);
            return candidate;
        }
    }
    // What Security.CheckOrigin says of a request's Origin header.
    public enum OriginVerdict { None, Allowed, Refused }

    public static class Security
    {
        // Compared without stopping at the first difference, so how long the
        // check takes says nothing about how many of the characters were right.
        public static bool SameToken(string sent, string expected)
        {
            if(sent == null || expected == null) return false;
            // A typed or pasted token may differ in case and surrounding blank
            // space, so both are normalised here rather than rejected: a token
            // that differs only in case is the same secret. Eight hex digits
            // carry 32 bits, which is enough against someone who is not already
            // on this computer.
            var a = System.Text.Encoding.UTF8.GetBytes(sent.Trim().ToUpperInvariant());
            var b = System.Text.Encoding.UTF8.GetBytes(expected.Trim().ToUpperInvariant());
            // Tokens of different lengths return at once, and two empty tokens never match.
            if(a.Length != b.Length || a.Length == 0) return false;
            var differences = 0;
            // OR-ing every XOR leaves 0 only when all bytes agree, so " ab12cd34 " matches
            // "AB12CD34".
            for(var t = 0; t < a.Length; t++) differences |= a[t] ^ b[t];
            return differences == 0;
        }

        // Only an origin the settings already name is allowed through, because
        // the model's own numbers are on the other side of that browser tab.
        // A browser that sends no origin is not offering anything, so it
        // carries no CORS headers of its own and the address and token checks
        // still stand between it and the model.
        public static OriginVerdict CheckOrigin(string origin, IEnumerable<string> allowed)
        {
            if(string.IsNullOrWhiteSpace(origin)) return OriginVerdict.None;
            // A null allowed list refuses every origin. Matching ignores case but not surrounding
            // spaces.
            foreach(var known in allowed ?? new string[0])
                if(string.Equals(known, origin, StringComparison.OrdinalIgnoreCase))
                    return OriginVerdict.Allowed;
            return OriginVerdict.Refused;
        }

        public static void AddCors(IDictionary<string,string> headers, string origin)
        {
            // No origin means no CORS headers at all.
            if(string.IsNullOrEmpty(origin)) return;
            headers["Access-Control-Allow-Origin"] = origin;
            // The origin is echoed back, so caches must keep one answer per origin.
            headers["Vary"] = "Origin";
            headers["Access-Control-Allow-Methods"] = "GET, POST, OPTIONS";
            headers["Access-Control-Allow-Headers"] = "content-type, x-torbelio-token";
            // Answers a Chrome private-network preflight from a public page to this local server.
            headers["Access-Control-Allow-Private-Network"] = "true";
            // Browsers may reuse the preflight answer for 600 seconds.
            headers["Access-Control-Max-Age"] = "600";
        }
    }

    public sealed class Settings
    {
        public const int DefaultPort = 8787;
        // Each host keeps its own settings file in the same folder.
        public static string Folder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torbelio");
        /// <summary>
        /// Always SAP2000's file, whatever the host; Save writes OwnPath instead.
        /// </summary>
        public static string FilePath => Path.Combine(Folder, HostInfo.Sap2000.SettingsFile);
        string OwnPath => Path.Combine(Folder, Host.SettingsFile);

        public static readonly string[] KnownOrigins = new string[]{
            // The address the reports are served from, and the local dev servers.
            "http://203.0.113.10:8088", "http://localhost:3000", "http://127.0.0.1:3000",
            "http://localhost:3111", "http://127.0.0.1:3111" };

        public string Token { get; set; }
        public int PanelWidth { get; set; }
        public bool PanelFolded { get; set; }
        public bool PanelMakesRoom { get; set; }
        public int Port { get; set; } = DefaultPort;
        public List<string> Origins { get; set; } = new List<string>();

        // Where this settings came from, never written to the file: the bridge
        // in this folder is a different program's, so what the badge shows and
        // what Save writes depend on it.
        [Newtonsoft.Json.JsonIgnore]
        public HostInfo Host { get; private set; } = HostInfo.Sap2000;

        // Four bytes of a cryptographic source, shown grouped so it reads like
        // a code rather than an opaque string. 32 bits is not a secret worth
        // defending against someone who can already reach this computer.
        public static string NewToken()
        {
            var bytes = new byte[4];
            using(var random = System.Security.Cryptography.RandomNumberGenerator.Create()) random.GetBytes(bytes);
            // Bytes 1F A0 03 BC give "1FA003BC": eight uppercase hex digits, which SameToken
            // compares ignoring case.
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        // Default names the host that wants this folder's settings, and the
        // file it is kept in is that host's own so two of them do not share
        // a port or an origin list a model must be sent with.
        public static Settings Load() { return Load(HostInfo.Sap2000); }
        public static Settings Load(HostInfo host)
        {
            host = host ?? HostInfo.Sap2000;
            var filePath = Path.Combine(Folder, host.SettingsFile);
            Settings settings = null;
            try
            {
                if(File.Exists(filePath)) settings = Wire.Read<Settings>(File.ReadAllText(filePath));
            }
            catch { settings = null; }
            // A missing or unreadable file gives fresh settings on the host's default port. A new
            // token is not written until Save.
            settings = settings ?? new Settings { Port = host.DefaultPort };
            settings.Host = host;
            if(string.IsNullOrWhiteSpace(settings.Token)) settings.Token = NewToken();
            // A port outside 1 to 65535 falls back to the host's default.
            if(settings.Port <= 0 || settings.Port > 65535) settings.Port = host.DefaultPort;
            settings.Origins = settings.Origins ?? new List<string>();
            // Known origins are added back on every load, so deleting them from the file does not
            // last.
            foreach(var known in KnownOrigins)
                if(!settings.Origins.Contains(known, StringComparer.OrdinalIgnoreCase)) settings.Origins.Add(known);
            return settings;
        }

        /// <summary>
        /// Returns null on success, or the exception's message.
        /// </summary>
        public string Save()
        {
            try
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(OwnPath, Wire.Write(this));
                return null;
            }
            catch(Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// True only when the origin was added. A blank origin, or one already listed after
        /// trimming and ignoring case, gives false. Nothing is saved here.
        /// </summary>
        public bool Allow(string origin)
        {
            if(string.IsNullOrWhiteSpace(origin)) return false;
            if(Origins.Contains(origin.Trim(), StringComparer.OrdinalIgnoreCase)) return false;
            Origins.Add(origin.Trim());
            return true;
        }
    }
}
