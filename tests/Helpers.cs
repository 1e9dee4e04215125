using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Moq;
using Newtonsoft.Json.Linq;
using Sap2000;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    /// <summary>
    /// The bridge as BridgeWindow joins it - BuildService, PatchService with an UndoHistory, Reader, AnalysisService
    /// and LivePaused - on a DynamicAdapter over the SAP2000 stand-in, listening on a free port, with its undo copies
    /// and saved models in a temporary folder.
    /// </summary>
    public sealed class Bridge : IDisposable
    {
        /// <summary>
        /// Settings take this as the token, and Send puts it in X-Torbelio-Token unless a test
        /// passes null.
        /// </summary>
        public const string Code = "AB12CD34";
        /// <summary>
        /// This is the only origin added to the settings. Send adds an Origin header only when it
        /// is given one.
        /// </summary>
        public const string Site = "http://localhost:3111";

        public readonly SapModel Model = new SapModel();
        public readonly ISapAdapter Sap;
        public readonly UndoHistory Undo;
        public readonly BridgeServer Server;
        public readonly string Folder = Temp.Folder();
        public string OpenTitle;
        public bool Paused;

        public Bridge()
        {
            Model.InitializeNewModel(6);
            Model.File.NewBlank();
            Sap = new DynamicAdapter(Model);
            Undo = new UndoHistory(Path.Combine(Folder, "undo"));
            // Port 0 lets the system pick a free port, which Send reads back from Server.Port.
            var settings = new Settings { Port = 0, Token = Code };
            settings.Origins.Add(Site);
            Server = new BridgeServer(settings)
            {
                OnHealth = () => new HealthSap { Version = Sap.GetProgramInfo()?.Version, ModelFilename = Sap.GetModelFilename() },
                OnBuild = request =>
                {
                    // The build is handed the title of the model that was open before it.
                    // OpenTitle then takes the request's title whatever the reply, becoming null
                    // when the request has no model.
                    var reply = BuildService.Run(Sap, request, Undo, OpenTitle);
                    OpenTitle = request.Model?.Title;
                    return reply;
                },
                OnUpdate = request => PatchService.Run(Sap, request, OpenTitle, Undo),
                OnRead = () =>
                {
                    var snapshot = Reader.Run(Sap);
                    // The snapshot's title is the one this bridge kept from the last build.
                    snapshot.Title = OpenTitle;
                    return snapshot;
                },
                OnAnalyze = request => AnalysisService.Run(Sap, request),
                LivePaused = () => Paused,
            };
            // Start answers null when the server has started.
            Assert.Null(Server.Start());
        }

        /// <summary>
        /// Three joints and two frames, a joint load and a point load halfway along the beam, saved into the temporary
        /// folder so that undo never needs the user's documents.
        /// </summary>
        public string Portal(string title = "Portal", bool confirm = true) => @"{""confirm"": " + (confirm ? "true" : "false")
            + @", ""run"": true, ""savePath"": " + Newtonsoft.Json.JsonConvert.ToString(Path.Combine(Folder, "portal.sdb")) + @",
            ""model"": { ""title"": """ + title + @""",
              ""materials"": [{ ""name"": ""S355"", ""type"": 1, ""e"": 2.1e8, ""nu"": 0.3, ""fy"": 355000 }],
              ""sections"": [{ ""name"": ""IPE300"", ""material"": ""S355"", ""shape"": ""I"", ""dims"": { ""t3"": 300, ""t2"": 150, ""tf"": 10.7, ""tw"": 7.1 } }],
              ""joints"": [{ ""name"": ""1"", ""x"": 0, ""y"": 0, ""z"": 0, ""restraint"": [true, true, true, true, true, true] },
                         { ""name"": ""2"", ""x"": 0, ""y"": 0, ""z"": 3 }, { ""name"": ""3"", ""x"": 5, ""y"": 0, ""z"": 3 }],
              ""frames"": [{ ""name"": ""C1"", ""i"": ""1"", ""j"": ""2"", ""section"": ""IPE300"" },
                         { ""name"": ""B1"", ""i"": ""2"", ""j"": ""3"", ""section"": ""IPE300"" }],
              ""patterns"": [{ ""name"": ""Q"", ""type"": 3 }],
              ""cases"": [{ ""name"": ""Q"", ""loads"": [{ ""pattern"": ""Q"", ""sf"": 1 }] }],
              ""jointLoads"": [{ ""joint"": ""3"", ""pattern"": ""Q"", ""values"": [10, 0, -20, 0, 0, 0] }],
              ""pointLoads"": [{ ""frame"": ""B1"", ""pattern"": ""Q"", ""dir"": 10, ""dist"": 0.5, ""value"": 8 }] } }";

        /// <summary>
        /// The title goes between quotes as given, so it must contain no quote or backslash. The
        /// ops are pasted in as JSON text, with the caller separating them by commas.
        /// </summary>
        public static string Patch(string title, string ops) => @"{""patch"": {""title"": """ + title + @""", ""ops"": [" + ops + "]}}";

        /// <summary>
        /// Joint 4, at x 5 and z 0, lies under the portal's joint 3 at x 5 and z 3.
        /// </summary>
        public const string AddJoint = @"{""kind"": ""joint.add"", ""joint"": {""name"": ""4"", ""x"": 5, ""y"": 0, ""z"": 0}}";

        /// <summary>One request over a socket of its own; <paramref name="slowly"/> sends the body in pieces, late.</summary>
        public Reply Send(string method, string path, string body = null, string origin = null, string token = Code, bool slowly = false)
        {
            using (var client = new TcpClient("127.0.0.1", Server.Port))
            using (var stream = client.GetStream())
            {
                // A null body is sent as no bytes, with a Content-Length of 0.
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                var head = method + " " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: " + bytes.Length + "\r\n"
                    + (origin == null ? "" : "Origin: " + origin + "\r\n")
                    + (token == null ? "" : "X-Torbelio-Token: " + token + "\r\n") + "\r\n";
                var headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                // When slowly is set, the body is split into at most three pieces (for 100 bytes:
                // 34, 34 and 32), each sent after a 100 ms pause. Otherwise it goes in a single
                // write.
                var piece = slowly ? bytes.Length / 3 + 1 : Math.Max(bytes.Length, 1);
                for (var at = 0; at < bytes.Length; at += piece)
                {
                    if (slowly) Thread.Sleep(100);
                    stream.Write(bytes, at, Math.Min(piece, bytes.Length - at));
                }
                // ReadToEnd returns only when the server closes the connection, so the reply is
                // complete.
                var text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                // The status is the three characters after "HTTP/1.1" and a space. The head is
                // everything before the blank line, and the body is everything after it.
                return new Reply(int.Parse(text.Substring(9, 3)), text.Substring(0, split), text.Substring(split + 4));
            }
        }

        public void Dispose()
        {
            Server.Stop();
            // Remove swallows every error, so a folder that is still in use is left behind rather
            // than failing the test.
            Temp.Remove(Folder);
        }
    }

    public sealed class Reply
    {
        public Reply(int status, string head, string body) { Status = status; Head = head; Body = body; }
        public int Status { get; }
        public string Head { get; }
        public string Body { get; }
        public JObject Json => JObject.Parse(Body);
    }

    public static class Temp
    {
        public static string Folder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ixranex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Remove(string folder)
        {
            try { Directory.Delete(folder, true); } catch { }
        }
    }

    /// <summary>Mocks whose reads answer an empty, successful reply rather than null.</summary>
    public sealed class Blank : DefaultValueProvider
    {
        public static Mock<T> Mock<T>() where T : class => new Mock<T> { DefaultValueProvider = new Blank() };

        public static SapNameList Names(params string[] names) => new SapNameList { Names = names };

        /// <summary>
        /// Value types answer their default, so a setter returns 0 (the success code) and a flag
        /// returns false. Strings and arrays answer empty, a class with a parameterless constructor
        /// answers a new instance, and anything else answers null.
        /// </summary>
        protected override object GetDefaultValue(Type type, Mock mock)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
        }
    }
}
