/*
 * Exercises the settings classes, the editor form and the discovery listener inside the test
 * process rather than through AudioServer.exe. The static constructor points XDG_CONFIG_HOME at a
 * temporary folder unique to the test run. Every test here and in ScreenTests starts from an
 * emptied settings folder through Reset. Call and Field reach private handlers and fields by
 * reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Com.VelneLia.AudioServer.Data;
using Com.VelneLia.AudioServer.Net;
using Xunit;

namespace Com.VelneLia.AudioServer.Tests
{
    /// <summary>Settings.xml read and written by the program's own classes, in a folder of the tests' own.</summary>
    public class SettingsTests
    {
        static SettingsTests()
        {
            // This runs before any member of the class is first used, including a Reset called
            // from ScreenTests, so both classes share the folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "audioserver-tests-" + Guid.NewGuid().ToString("N")));
        }

        public SettingsTests() => Reset();

        /// <summary>Empties the settings folder.</summary>
        internal static void Reset()
        {
            // Deletes the folder recursively and recreates it, so each test starts with an
            // existing, empty folder and no Settings.xml.
            if (Directory.Exists(Settings.SettingsDirectory)) Directory.Delete(Settings.SettingsDirectory, true);
            Directory.CreateDirectory(Settings.SettingsDirectory);
        }

        /// <summary>
        /// The method is looked up by name alone, so the name must not be overloaded. A null target
        /// or an unknown name throws.
        /// </summary>
        internal static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>
        /// Only non-public instance fields declared on the object's own type are found; private
        /// fields of a base class are not.
        /// </summary>
        internal static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        [Fact]
        public void Settings_load_and_save_round_trip()
        {
            File.WriteAllText(Settings.SettingsPath, "<Settings><Manifest Id='m1'>" + Server.Lessons +
                "</Manifest><Devices><Device Id='102' /><Device Id='101' /></Devices></Settings>");
            var settings = new Settings();
            // Devices come back sorted by ID, although the file lists 102 first.
            Assert.Equal(new[] { "101", "102" }, settings.Devices.Select(d => d.Id));
            settings.Devices.Add(new Device("103"));
            settings.Save();
            var text = File.ReadAllText(Settings.SettingsPath);

            var reloaded = new Settings();
            Assert.Equal("m1", reloaded.Manifest.Id);
            Assert.Equal(new[] { "Warm Up", "Cool Down" }, reloaded.Manifest.Tracks.Select(t => t.Name));
            Assert.Equal(new[] { "t1", "t2" }, reloaded.Manifest.TrackLists.Find("l1"));
            Assert.Equal(new[] { "101", "102", "103" }, reloaded.Devices.Select(d => d.Id));
            reloaded.Save();
            // Saving the reloaded settings must reproduce the first save's text exactly, so
            // nothing is lost between loading and saving.
            Assert.Equal(text, File.ReadAllText(Settings.SettingsPath));
        }

        [Fact]
        public void A_track_list_naming_an_unknown_track_is_refused()
        {
            // The lesson names t9, which no Track element defines, and the error message must name
            // it.
            var error = Assert.Throws<AudioServerException>(() => TransactionTests.Manifest(
                "<Track Id='t1' Extension='.mp3' Name='Warm Up' /><TrackList Id='l1' Name='Lesson 1'><Track Id='t9' /></TrackList>"));
            Assert.Contains("t9", error.Message);
        }

        [Fact]
        public void Missing_settings_file_is_named()
        {
            var error = Assert.Throws<AudioServerException>(() => new Settings());
            // Reset left no file behind, so the Settings constructor has nothing to read.
            Assert.Contains(Settings.SettingsPath, error.Message);
        }

        [Fact]
        public void Editor_OK_writes_settings_and_audio_and_Cancel_writes_nothing()
        {
            var audio = Path.Combine(Settings.SettingsDirectory, "Breathing.mp3");
            File.WriteAllBytes(audio, Server.Audio("t1"));

            using (var form = new SettingsForm())
            {
                // Adds a category and then the audio file by calling the form's private handlers
                // directly.
                Call(form, "AddCategoryLabel_LinkClicked", null, null);
                Call(form, "Add", new object[] { new[] { audio } });
                // Cancel must leave no Settings.xml behind.
                Call(form, "CancelButton_Click", null, EventArgs.Empty);
            }
            Assert.False(File.Exists(Settings.SettingsPath));

            using (var form = new SettingsForm())
            {
                Call(form, "AddCategoryLabel_LinkClicked", null, null);
                Call(form, "Add", new object[] { new[] { audio } });
                Call(form, "AcceptButton_Click", null, EventArgs.Empty);
            }
            // Reloading shows exactly one lesson, named New Category, holding one track named
            // after the file without its extension.
            var manifest = new Settings().Manifest;
            var lesson = manifest.TrackLists.Single();
            var track = manifest.Tracks.Find(lesson.Single());
            Assert.Equal(("New Category", "Breathing", ".mp3"), (lesson.Name, track.Name, track.Extension));
            // The audio has been copied to the track's own path with identical bytes.
            Assert.Equal(Server.Audio("t1"), File.ReadAllBytes(Settings.GetTrackPath(track.Id, track.Extension)));

            using (var form = new SettingsForm())
            {
                // A new editor shows the saved category and its track in the tree.
                var nodes = Field<TreeView>(form, "treeView").Nodes;
                Assert.Equal(("New Category", "Breathing"), (nodes[0].Text, nodes[0].Nodes[0].Text));
            }
        }

        [Fact]
        public void Discovery_listener_answers_CODI_with_REDI()
        {
            // The listener on its own, without the server process, answers discovery from
            // loopback.
            using (new DiscoveryListener())
            {
                Assert.Equal(IPAddress.Loopback, FakeDevice.Discover());
            }
        }
    }
}
