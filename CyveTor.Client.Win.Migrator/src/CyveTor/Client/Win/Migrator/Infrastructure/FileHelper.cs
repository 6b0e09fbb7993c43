/*
 * Copies a file asynchronously in 16 KB chunks, reporting the running total of bytes written after
 * each chunk. CopyAsync opens both files and passes the streams to the CopyToAsync extension,
 * which runs the read and write loop. Cancellation is checked before each open and passed to every
 * read and write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string sourceFileName, string destinationFileName, bool overwrite,
            Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Opened for reading only, sharing it with any process that holds it open.
            using (var source = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // With overwrite true, Create truncates any existing file; with false, CreateNew
                // throws if the destination already exists.
                using (var destination = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await source.CopyToAsync(destination, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var bufferSize = 16384;
            var buffer = new byte[bufferSize];
            int bytesRead;

            var position = 0L;
            // The loop ends when ReadAsync returns 0 at end of stream; a short read writes only
            // the bytes actually read.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                position += bytesRead;
                // The total is cumulative: a 40000-byte file reports 16384, 32768, then 40000. A
                // null callback is skipped.
                progress?.Invoke(position);
            }
        }
    }
}
