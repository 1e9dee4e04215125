/*
 * Drives the program's HTTP server end to end through a Bridge, with one test per numbered job and
 * a few tests for refused requests. xUnit builds a new instance of the class for each test and
 * calls Dispose after it, so model contents, undo steps and replaced server handlers never carry
 * from one test to the next. Each request goes through _bridge.Send with a method, a path, an
 * optional body and optional token and origin, and the reply exposes Status, Head, Body and parsed
 * Json. Tests that need a model first POST the portal body to /build, then read it, patch it,
 * analyse it or undo it, and check both the reply and the Bridge's Undo and Sap objects.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    /// <summary>One test a job of shared/jobs.md, through the bridge as the program joins it.</summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Created once per test, because xUnit builds a new class instance for each test method.
        /// </summary>
        readonly Bridge _bridge = new Bridge();

        public void Dispose() => _bridge.Dispose();

        [Fact]
        public void Job01_InfoDescribesThePlugin()
        {
            var text = "";
            // Info writes its text through the ref argument and must return 0, and that text must
            // start with the plugin name and mention the loopback address.
            Assert.Equal(0, new cPlugin().Info(ref text));
            Assert.StartsWith("IxraNex", text);
            Assert.Contains("127.0.0.1", text);
        }

        [Fact]
        public void Job03_HomePageNamesTheProgramWithoutACode()
        {
            // Both paths must serve the same HTML page, and token null shows that the page is
            // served without the pairing code.
            foreach (var path in new[] { "/", "/index.html" })
            {
                var reply = _bridge.Send("GET", path, token: null);
                Assert.Equal(200, reply.Status);
                Assert.Contains("Content-Type: text/html", reply.Head);
                Assert.Contains("running inside SAP2000", reply.Body);
            }
        }

        [Fact]
        public void Job04_HealthSaysTheVersionAndWhatTheHostReports()
        {
            // The request carries no token, so /health is open like the home page, and nothing has
            // been built in this fresh bridge when it is read.
            var health = _bridge.Send("GET", "/health", token: null).Json;
            Assert.Equal("torbelio-bridge", (string)health["name"]);
            Assert.Equal("plugin", (string)health["kind"]);
            Assert.Equal("2.11.0", (string)health["version"]);
            Assert.Equal("SAP2000", (string)health["program"]);
            Assert.Equal("stand-in 1.0 (stubs/Sap2000)", (string)health["sap"]["version"]);
            Assert.Equal("", (string)health["sap"]["modelFilename"]);
        }

        [Fact]
        public void Job05_OriginGate()
        {
            string refused = null;
            // Records the origin handed to OriginRefused, so the test can check that the event
            // carries the header value exactly as it was sent.
            _bridge.Server.OriginRefused += origin => refused = origin;

            // An origin outside the allowed list gets 403 with error "origin" even on an address
            // that would otherwise answer.
            var stranger = _bridge.Send("GET", "/model", origin: "http://elsewhere.example");
            Assert.Equal(403, stranger.Status);
            Assert.Equal("origin", (string)stranger.Json["error"]);
            Assert.Equal("http://elsewhere.example", refused);

            var allowed = _bridge.Send("GET", "/health", origin: Bridge.Site);
            Assert.Contains("Access-Control-Allow-Origin: " + Bridge.Site, allowed.Head);

            // The preflight carries no token and still gets 204, and it names the token header
            // among the allowed headers so that a page on the allowed site can send it.
            var preflight = _bridge.Send("OPTIONS", "/build", origin: Bridge.Site, token: null);
            Assert.Equal(204, preflight.Status);
            Assert.Contains("Access-Control-Allow-Headers: content-type, x-torbelio-token", preflight.Head);

            // A request without an Origin header gets no Access-Control headers at all.
            Assert.DoesNotContain("Access-Control", _bridge.Send("GET", "/health").Head);
        }

        [Fact]
        public void Job06_EveryOtherAddressNeedsThePairingCode()
        {
            // With no token the error is "pairing-code", and a code one character off gets 403,
            // while the right code in lower case with spaces around it passes, as SameToken
            // allows.
            Assert.Equal("pairing-code", (string)_bridge.Send("GET", "/model", token: null).Json["error"]);
            Assert.Equal(403, _bridge.Send("POST", "/analyze", token: "AB12CD35").Status);
            Assert.Equal(200, _bridge.Send("GET", "/model", token: "  ab12cd34 ").Status);
        }

        [Fact]
        public void Job07_BuildMakesTheWholeModelAndAnUndoStep()
        {
            // No token argument is given here, yet the reply is 200, so Send's default token is
            // one the server accepts.
            var reply = _bridge.Send("POST", "/build", _bridge.Portal());
            Assert.Equal(200, reply.Status);
            var built = reply.Json;
            // The raw body is passed as the assertion message, so a failed build shows the
            // server's whole answer.
            Assert.True((bool)built["ok"], reply.Body);
            Assert.Equal(3, (int)built["counts"]["joints"]);
            Assert.Equal(2, (int)built["counts"]["frames"]);
            Assert.EndsWith("portal.sdb", (string)built["saved"]);
            // The saved file is read back as JSON, and the single point load in it must keep its
            // Start value of 2.5.
            var saved = JObject.Parse(File.ReadAllText((string)built["saved"]));
            Assert.Equal(2.5, (double)saved["PointLoads"].Single()["Start"]);
            // Building records exactly one undo step, and the reply's undo field is that step's
            // Id.
            Assert.Equal((int)built["undo"], _bridge.Undo.Steps.Single().Id);
        }

        [Fact]
        public void Job08_LiveChangeAppliesAPatchWithAnUndoStep()
        {
            _bridge.Send("POST", "/build", _bridge.Portal());
            // The patch title must match the built model's title "Portal"; AddJoint adds joint "4"
            // next to the portal's joints 1 to 3.
            var reply = _bridge.Send("POST", "/update", Bridge.Patch("Portal", Bridge.AddJoint)).Json;
            Assert.True((bool)reply["ok"]);
            Assert.Equal(1, (int)reply["applied"]);
            // The update adds its own undo step after the build's, described by what it changed.
            Assert.Equal("1 joint", _bridge.Undo.Steps.Last().What);
            Assert.Contains("4", _bridge.Sap.PointObjGetNameList().Names);
        }

        [Fact]
        public void Job09_ReadTheModel()
        {
            _bridge.Send("POST", "/build", _bridge.Portal());
            var model = _bridge.Send("GET", "/model").Json;
            Assert.Equal("Portal", (string)model["title"]);
            Assert.EndsWith("portal.sdb", (string)model["filename"]);
            // Joints come back in name order, so index 2 is joint "3", the corner at x 5, y 0, z
            // 3.
            Assert.Equal(new[] { "1", "2", "3" }, model["joints"].Select(j => (string)j["name"]));
            var corner = model["joints"][2];
            Assert.Equal(new[] { 5.0, 0, 3 }, new[] { (double)corner["x"], (double)corner["y"], (double)corner["z"] });
            Assert.Equal(6, model["joints"][0]["restraint"].Count());
            var beam = model["frames"][1];
            // Reads four fields of the second frame in a fixed key order and compares them as one
            // sequence.
            Assert.Equal(new[] { "B1", "2", "3", "IPE300" }, new[] { "name", "i", "j", "section" }.Select(k => (string)beam[k]));
            // Index 2 of the single joint load's values is -20, the same entry the AFailedBuild
            // test rewrites in the portal body.
            Assert.Equal(new[] { -20.0 }, model["jointLoads"].Select(l => (double)l["values"][2]));
            Assert.Equal(new[] { "IPE300" }, model["sections"].Select(s => (string)s));
            Assert.Equal(2, (int)model["frameCount"]);
        }

        [Fact]
        public void Job10_AnalyseRunsAndReadsTheBaseReaction()
        {
            _bridge.Send("POST", "/build", _bridge.Portal());
            // Asks only for reactions, so the test checks just the run statuses and the base
            // reactions.
            var results = _bridge.Send("POST", "/analyze", @"{""read"": [""reactions""]}").Json;
            Assert.True((bool)results["ran"]);
            // Every entry in the status list must report 4.
            Assert.All(results["status"], s => Assert.Equal(4, (int)s["status"]));
            var q = results["base"].Single(b => (string)b["name"] == "Q");
            // Case Q's base reaction is compared as all six components at once.
            Assert.Equal(new[] { -10.0, 0, 20, 0, -130, 0 }, q["f"].Select(v => (double)v));
        }

        [Fact]
        public void Job11_UndoAndRedoMoveTheModelThroughItsSteps()
        {
            _bridge.Send("POST", "/build", _bridge.Portal());
            _bridge.Send("POST", "/update", Bridge.Patch("Portal", Bridge.AddJoint));
            // Re-reads the model from the host on each call, so the counts follow each GoTo
            // instead of an earlier reply.
            int Joints() => _bridge.Send("GET", "/model").Json["joints"].Count();

            // Step ids run 0 for before the build (no joints), 1 for after the build (3 joints)
            // and 2 for after the patch (4 joints). GoTo moves backwards and forwards, and after
            // going back to 0 a redo is still available.
            Assert.True(_bridge.Undo.GoTo(_bridge.Sap, 1, "Portal").Ok);
            Assert.Equal(3, Joints());
            Assert.True(_bridge.Undo.GoTo(_bridge.Sap, 0, "Portal").Ok);
            Assert.Equal(0, Joints());
            Assert.True(_bridge.Undo.CanRedo);
            Assert.True(_bridge.Undo.GoTo(_bridge.Sap, 2, "Portal").Ok);
            Assert.Equal(4, Joints());
        }

        [Fact]
        public void Job13_TablesAndStructureAreOnlyForEtabs()
        {
            // This SAP2000 plugin does not serve the table and structure addresses, whatever the
            // method or query.
            Assert.Equal("not-found", (string)_bridge.Send("GET", "/tables").Json["error"]);
            Assert.Equal(404, _bridge.Send("POST", "/table", @"{""key"": ""Story Drifts""}").Status);
            Assert.Equal(404, _bridge.Send("GET", "/structure?design=1").Status);
        }

        [Fact]
        public void TheServerRefusesWhatItCannotTake()
        {
            Assert.Equal(404, _bridge.Send("GET", "/nothing").Status);
            Assert.Equal(404, _bridge.Send("POST", "/nothing").Status);
            // An empty POST gets error "body", an empty object and a cut-off JSON text get 400,
            // and confirm false gets error "confirm". None of these records an undo step.
            Assert.Equal("body", (string)_bridge.Send("POST", "/build").Json["error"]);
            Assert.Equal(400, _bridge.Send("POST", "/build", "{}").Status);
            Assert.Equal(400, _bridge.Send("POST", "/update", "{").Status);
            Assert.Equal("confirm", (string)_bridge.Send("POST", "/build", _bridge.Portal(confirm: false)).Json["error"]);
            Assert.Empty(_bridge.Undo.Steps);

            _bridge.Send("POST", "/build", _bridge.Portal());
            // A patch for a title other than the open model's gets 409, and the message names that
            // title inside guillemets.
            var other = _bridge.Send("POST", "/update", Bridge.Patch("Other", Bridge.AddJoint));
            Assert.Equal(409, other.Status);
            Assert.Contains("«Other»", (string)other.Json["message"]);
            // While the bridge is paused an update is refused with a message saying so, and joint
            // "4" is never added.
            _bridge.Paused = true;
            Assert.Contains("paused", (string)_bridge.Send("POST", "/update", Bridge.Patch("Portal", Bridge.AddJoint)).Json["message"]);
            Assert.DoesNotContain("4", _bridge.Sap.PointObjGetNameList().Names);

            // A build handler that throws SapBusy makes the server answer 409 rather than a failed
            // build.
            _bridge.Server.OnBuild = request => throw new SapBusy("busy");
            Assert.Equal(409, _bridge.Send("POST", "/build", _bridge.Portal()).Status);
        }

        [Fact]
        public void AFailedBuildAnswers500WithItsProblems()
        {
            // Breaks the portal in two places, an unknown section "HEB" and null joint-load
            // values. The frame call then returns 1, and the server answers 500 with error "build"
            // and a problem line for that call.
            var broken = _bridge.Portal().Replace(@"""section"": ""IPE300"" }]", @"""section"": ""HEB""}]")
                .Replace(@"""values"": [10, 0, -20, 0, 0, 0]", @"""values"": null");
            var reply = _bridge.Send("POST", "/build", broken);
            Assert.Equal(500, reply.Status);
            Assert.Equal("build", (string)reply.Json["error"]);
            Assert.Contains("AddByPoint B1 -> returned 1", reply.Json["problems"].Select(p => (string)p));
        }

        [Fact]
        public void ABodyIsReadToItsContentLength()
        {
            // With slowly set, Send changes how the body is delivered, and the build must still
            // succeed because the server reads the body up to its Content-Length.
            var reply = _bridge.Send("POST", "/build", _bridge.Portal(), slowly: true);
            Assert.True((bool)reply.Json["ok"], reply.Body);
        }
    }
}
