using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace CyveTor.Tests.Settings
{
    public class GlobalAppSettingsTests
    {
        /// <summary>
        /// A memory source that can also be written to. UpdateAsync replaces its whole content.
        /// </summary>
        private class UpdatableSource : MemorySettingsSource, IDynamicSettingsSourceUpdater
        {
            public UpdatableSource(DynamicSettings settings) : base(settings)
            {
            }

            public Task UpdateAsync(DynamicSettings settings, CancellationToken cancellationToken)
            {
                Settings = settings;
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Counts how many times the lock is currently held. Each dispose releases one hold.
        /// </summary>
        private class CountingLock : IGlobalAppSettingsUpdaterLock, IDisposable
        {
            public int Held;

            public Task<IDisposable> AcquireAsync(CancellationToken cancellationToken)
            {
                Held++;
                // Returns itself as the handle, so disposing the handle lowers the count.
                return Task.FromResult<IDisposable>(this);
            }

            public void Dispose() => Held--;
        }

        [Fact]
        public void LaterSourcesOverrideEarlierOnesAndTheDefaults()
        {
            var settings = new GlobalAppSettings();
            settings.AddSource(new MemorySettingsSource(new DynamicSettings().With("a", "first").With("b", "first")));
            settings.AddSource(new MemorySettingsSource(new DynamicSettings().With("b", "second")));
            // set after the sources, still read below them
            settings.SetDefaultSource(new MemorySettingsSource(new DynamicSettings().Update("a", "default").Update("c", "7")));

            // "a" comes from the first source rather than the default. The default's "7" is a
            // string and reads as the int 7. A missing key reads as null, and so does the data
            // path, since no source sets it.
            IGlobalAppSettingsSnapshot snapshot = settings.GetSnapshot();
            Assert.Equal("first", snapshot.Get<string>("a"));
            Assert.Equal("second", settings.Get<string>("b"));
            Assert.Equal(7, snapshot.Get<int>("c"));
            Assert.Null(snapshot.Get<string>("missing"));
            Assert.Null(snapshot.TimelineDataPath);
        }

        [Fact]
        public async Task UpdaterSavesIntoTheUpdatableSourceUnderTheLock()
        {
            var updaterLock = new CountingLock();
            var settings = new GlobalAppSettings(updaterLock);
            var written = new UpdatableSource(new DynamicSettings().With("kept", 1));
            settings.AddSource(written);
            settings.AddSource(new MemorySettingsSource(new DynamicSettings().With("TimelineDataPath", "over")));
            var before = settings.GetSnapshot();

            using (var updater = await settings.CreateUpdaterAsync(CancellationToken.None))
            {
                // The lock is held from the creation of the updater until the updater is disposed.
                Assert.Equal(1, updaterLock.Held);
                updater.SetValue("ActiveDatabase", @"C:\old.sdf");
                updater.SetValue("TimelineDataPath", "under");
                // Values set on the updater stay invisible until SaveAsync.
                Assert.Null(settings.Get<string>("ActiveDatabase"));
                await updater.SaveAsync(CancellationToken.None);
            }

            Assert.Equal(0, updaterLock.Held);
            Assert.Equal(@"C:\old.sdf", settings.Get<string>("ActiveDatabase"));
            // Saving keeps the keys the written source already had.
            Assert.Equal(1, written.Settings.Get<int>("kept"));
            // the later, read-only source still wins; a snapshot keeps what it saw
            Assert.Equal("over", settings.TimelineDataPath);
            Assert.Null(before.Get<string>("ActiveDatabase"));
        }

        [Fact]
        public async Task SavingWithoutAnUpdatableSourceFails()
        {
            var settings = new GlobalAppSettings();
            settings.AddSource(new MemorySettingsSource(new DynamicSettings()));
            using (var updater = await settings.CreateUpdaterAsync(CancellationToken.None))
            {
                updater.SetValue("x", 1);
                // No source can be written to. The failure comes at the save, not at SetValue.
                await Assert.ThrowsAsync<InvalidOperationException>(() => updater.SaveAsync(CancellationToken.None));
            }
        }

        [Fact]
        public void WithAndSetLeaveTheGivenSettingsUnchanged()
        {
            var empty = new DynamicSettings();
            var one = empty.With("k", 1);
            // Returns new settings and leaves `one` as it was.
            var two = DynamicSettingsUpdater.Set(one, "k", 2);

            Assert.False(empty.TryGetValue("k", out _));
            Assert.Equal(1, one.Get<int>("k"));
            Assert.Equal(2, two.Get<int>("k"));
        }

        [Fact]
        public void ConverterReadsStoredValuesAsTheAskedType()
        {
            // A stored long is narrowed to the asked type, strings are parsed, and enum names
            // match without regard to case ("friday"). A number maps to the enum value, so 1 is
            // Monday. An unrelated object throws InvalidCastException.
            Assert.Equal(5, SettingsConverter.Convert<int?>(5L));
            Assert.Equal(12, SettingsConverter.Convert<int>("12"));
            Assert.Null(SettingsConverter.Convert<int?>(null));
            Assert.Equal(DayOfWeek.Friday, SettingsConverter.Convert<DayOfWeek>("friday"));
            Assert.Equal(DayOfWeek.Monday, SettingsConverter.Convert<DayOfWeek>(1));
            Assert.Throws<InvalidCastException>(() => SettingsConverter.Convert<int>(new object()));
        }
    }

    internal static class DynamicSettingsTestExtensions
    {
        /// <summary>
        /// A missing key gives default(T), for example 0 for int.
        /// </summary>
        public static T Get<T>(this DynamicSettings settings, string key)
        {
            return settings.TryGetValue(key, out var value) ? SettingsConverter.Convert<T>(value) : default(T);
        }
    }
}
