using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Storage.ServerCommunication.V3.Resources;

namespace CyveTor.Client.Storage.Synchronization.Screenshots
{
	/// <summary>
	/// Screenshots kept as image files in a folder (the "LocalDisk" storage): the file's extension is the
	/// format, its last write time the time it was taken, its place among them its sequence; a PNG's size is read
	/// from its header.
	/// </summary>
	public class LocalDiskScreenshotSynchronizationDatabase : ILocalScreenshotSynchronizationDatabase
	{
		private readonly string _folder;

		public LocalDiskScreenshotSynchronizationDatabase(string folder)
		{
			_folder = folder;
		}

		public Task<ScreenshotResource[]> GetScreenshotsAsync(DateTimeOffset? takenAfter, CancellationToken cancellationToken)
		{
			if (!Directory.Exists(_folder)) return Task.FromResult(new ScreenshotResource[0]);

			var screenshots = new DirectoryInfo(_folder).GetFiles()
				.Where(f => f.Extension.Length > 1)
				.Select(f => new {File = f, Time = new DateTimeOffset(f.LastWriteTimeUtc)})
				.OrderBy(f => f.Time).ThenBy(f => f.File.Name)
				.Select((f, index) => new {f.File, f.Time, Sequence = index})
				.Where(f => takenAfter == null || f.Time > takenAfter)
				.Select(f => CreateScreenshot(f.File, f.Time, f.Sequence))
				.ToArray();
			return Task.FromResult(screenshots);
		}

		private static ScreenshotResource CreateScreenshot(FileInfo file, DateTimeOffset time, int sequence)
		{
			var image = File.ReadAllBytes(file.FullName);
			var format = file.Extension.Substring(1).ToLowerInvariant();
			var isPng = format == "png" && image.Length >= 24;
			return new ScreenshotResource
			{
				Time = time,
				Width = isPng ? ReadBigEndian(image, 16) : 0,
				Height = isPng ? ReadBigEndian(image, 20) : 0,
				Sequence = sequence,
				Format = format,
				Image = image
			};
		}

		private static int ReadBigEndian(byte[] bytes, int offset) =>
			bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
	}
}
