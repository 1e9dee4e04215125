/*
 * Tests how Settings are loaded, saved and reloaded, using a throwaway config folder for each
 * test. The constructor points XDG_CONFIG_HOME at that folder before any test runs, and Dispose
 * restores the old value. Write lets a test plant JSON for Load to read.
 */
using System;
using System.IO;
using System.Linq;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    /// <summary>Settings kept in a temporary application data folder (Mono reads it from XDG_CONFIG_HOME).</summary>
    public class SettingsTests : IDisposable
    {
        readonly string _folder = Temp.Folder();
        /// <summary>
        /// This initializer runs before the constructor body changes the variable, so it keeps the
        /// caller's value (null if unset) for Dispose.
        /// </summary>
        readonly string _before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public SettingsTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            // If Settings.Folder did not follow the variable, the tests would read and write the
            // real settings.
            Assert.StartsWith(_folder, Settings.Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _before);
            Temp.Remove(_folder);
        }

        void Write(string file, string json)
        {
            // The folder may not exist yet because nothing has been saved.
            Directory.CreateDirectory(Settings.Folder);
            File.WriteAllText(Path.Combine(Settings.Folder, file), json);
        }

        [Fact]
        public void Job12_CodePortSitesAndPanelChoicesAreKept()
        {
            var settings = Settings.Load();
            // With no file, Load creates a token of eight uppercase hex digits and uses the
            // default port 8787.
            Assert.Matches("^[0-9A-F]{8}$", settings.Token);
            Assert.Equal(8787, settings.Port);
            Assert.Equal(Settings.KnownOrigins, settings.Origins);

            Assert.True(settings.Allow("https://torbelio.example"));
            settings.PanelFolded = true;
            settings.PanelWidth = 500;
            Assert.Null(settings.Save());

            var again = Settings.Load();
            Assert.True(File.Exists(Path.Combine(Settings.Folder, "bridge.json")));
            Assert.Equal(settings.Token, again.Token);
            Assert.Contains("https://torbelio.example", again.Origins);
            Assert.True(again.PanelFolded);
            Assert.Equal(500, again.PanelWidth);
        }

        [Fact]
        public void LoadAddsTheKnownSitesOnceAndABadPortFallsBack()
        {
            // Port 70000 is above 65535, so Load falls back to 8787. Known sites are merged in
            // ignoring case, which leaves six origins with localhost:3000 listed once.
            Write("bridge.json", @"{""token"": ""00AA11BB"", ""port"": 70000, ""origins"": [""HTTP://LOCALHOST:3000"", ""https://mine.example""]}");
            var settings = Settings.Load();
            Assert.Equal("00AA11BB", settings.Token);
            Assert.Equal(8787, settings.Port);
            Assert.Equal(6, settings.Origins.Count);
            Assert.Single(settings.Origins, o => o.Equals("http://localhost:3000", StringComparison.OrdinalIgnoreCase));

            // Unparseable JSON still gives a Settings object with the defaults.
            Write("bridge.json", "not json");
            Assert.Equal(8787, Settings.Load().Port);
        }

        [Fact]
        public void AllowRefusesASiteAlreadyThereAndABlankOne()
        {
            var settings = new Settings();
            // Allow trims the site and compares ignoring case, so both later forms count as
            // already present. A blank site is refused, and only the trimmed text is stored.
            Assert.True(settings.Allow(" https://a.example "));
            Assert.False(settings.Allow("HTTPS://A.EXAMPLE"));
            Assert.False(settings.Allow(" https://a.example "));
            Assert.False(settings.Allow(" "));
            Assert.Equal(new[] { "https://a.example" }, settings.Origins);
        }

        [Fact]
        public void Job20_EtabsKeepsItsOwnFileAndPort()
        {
            Write("bridge.json", @"{""port"": 9000}");
            // The Etabs host ignores bridge.json, defaults to port 8789 and saves to etabs.json,
            // while the default load still reads 9000.
            var etabs = Settings.Load(HostInfo.Etabs);
            Assert.Equal(8789, etabs.Port);
            Assert.Same(HostInfo.Etabs, etabs.Host);
            Assert.Null(etabs.Save());
            Assert.True(File.Exists(Path.Combine(Settings.Folder, "etabs.json")));
            Assert.Equal(9000, Settings.Load().Port);
        }
    }
}
