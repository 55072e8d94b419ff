/*
 * Tests that SettingsManager writes a settings object to a file under the machine folder, reloads
 * it in a fresh manager, saves again when a property change is raised, and stops saving once the
 * object is removed. Every manager comes from NewManager, which registers the "mill_1" scope and
 * the SampleSettings type, so a later manager on the same temporary root reads what an earlier one
 * wrote. Dispose deletes the root, giving each test instance its own empty tree.
 */
namespace Solsarel.Tests.Cnc
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using Newtonsoft.Json;
    using ReactiveUI;
    using Solsarel.Cnc.Core.Settings;
    using Solsarel.Core;
    using Xunit;

    public sealed class SettingsManagerTests : IDisposable
    {
        public sealed class SampleSettings : SettingsObject
        {
            private string text_ = "default";
            /// <summary>
            /// RaiseAndSetIfChanged raises the change notification that the second test relies on
            /// to trigger a save.
            /// </summary>
            public string Text { get => text_; set => this.RaiseAndSetIfChanged(ref text_, value); }

            public ObservableCollection<string> Items { get; set; } = new ObservableCollection<string> { "seed" };

            public SampleSettings()
            {
                // Version 2 is the layout the version test compares against: a file with Version 1
                // loads, and a file with Version 3 is refused.
                Version = 2;
                Category = "machine";
                Name = "sample";
                Type = SettingsType.Machine;
                PersistanceType = SettingPersistanceType.Global;
            }
        }

        /// <summary>
        /// A GUID makes the root unique per test instance, so runs never read each other's files.
        /// </summary>
        private readonly string root_ = Path.Combine(Path.GetTempPath(), "p009-settings-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root_)) Directory.Delete(root_, true);
        }

        // A manager as Mint creates it, with a machine scope registered the way RegisterMachineSettings does.
        private SettingsManager NewManager()
        {
            // DefaultValueHandling.Ignore leaves out of the written file any member whose value
            // equals its type's default; indentation only affects layout.
            var serializer = new JsonObjectSerializer(new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                DefaultValueHandling = DefaultValueHandling.Ignore,
            });
            var manager = new SettingsManager(serializer, Path.Combine(root_, "user"), Path.Combine(root_, "machine"));
            manager.RegisterSettingsScope("mill_1");
            manager.RegisterSettingsObjectType(typeof(SampleSettings), "mill_1");
            return manager;
        }

        /// <summary>
        /// The expected location is the machine root, then the scope, then Category "machine", then
        /// Name "sample" with the ".jdso" extension.
        /// </summary>
        private string FilePath => Path.Combine(root_, "machine", "mill_1", "machine", "sample.jdso");

        [Fact]
        public void AddedSettingsAreSavedAndLoadedByTheNextManager()
        {
            var first = NewManager();
            // Before anything is added, the manager returns null for the type rather than a
            // default instance.
            Assert.Null(first.GetSettingsObject(typeof(SampleSettings)));
            first.AddSettingsObject(new SampleSettings { Text = "saved", Items = new ObservableCollection<string> { "a", "b" } }, "mill_1");
            Assert.True(File.Exists(FilePath));

            var loaded = NewManager().GetSettingsObject(typeof(SampleSettings), "mill_1") as SampleSettings;
            Assert.Equal("saved", loaded.Text);
            // The stored list replaces the constructor's one instead of being appended to it.
            Assert.Equal(new[] { "a", "b" }, loaded.Items);
            // Asking under the unregistered scope "other" yields null, even though a file exists
            // for "mill_1".
            Assert.Null(NewManager().GetSettingsObject(typeof(SampleSettings), "other"));
        }

        [Fact]
        public void AnnouncedChangeIsWrittenUntilTheObjectIsRemoved()
        {
            var manager = NewManager();
            var settings = new SampleSettings();
            manager.AddSettingsObject(settings, "mill_1");

            // Setting Text after adding must write the file at once, because a brand-new manager
            // already reads "changed".
            settings.Text = "changed";
            Assert.Equal("changed", ((SampleSettings)NewManager().GetSettingsObject(typeof(SampleSettings))).Text);

            manager.RemoveSettingsObject(settings, "mill_1");
            settings.Text = "after removal";
            // After removal, the change to Text is not saved; the file keeps "changed" and the
            // manager no longer returns the object.
            Assert.Null(manager.GetSettingsObject(typeof(SampleSettings)));
            Assert.Equal("changed", ((SampleSettings)NewManager().GetSettingsObject(typeof(SampleSettings))).Text);
        }

        [Fact]
        public void OlderFileVersionIsLoadedAndNewerOrBrokenOneIsNot()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));

            // A hand-written file with Version 1 keeps its Text, but the loaded object reports the
            // constructor's Version 2.
            File.WriteAllText(FilePath, "{ \"Version\": 1, \"Text\": \"old layout\" }");
            var older = (SampleSettings)NewManager().GetSettingsObject(typeof(SampleSettings));
            Assert.Equal("old layout", older.Text);
            Assert.Equal(2, older.Version);

            File.WriteAllText(FilePath, "{ \"Version\": 3, \"Text\": \"new layout\" }");
            Assert.Null(NewManager().GetSettingsObject(typeof(SampleSettings)));

            // Truncated JSON must make the lookup return null rather than throw.
            File.WriteAllText(FilePath, "{ \"Version\": 2, \"Text\": ");
            Assert.Null(NewManager().GetSettingsObject(typeof(SampleSettings)));
        }
    }
}
