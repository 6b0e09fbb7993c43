/*
 * Starts the migrator. It hooks assembly resolution so that AlphaFS.Dll loads from a Publish
 * folder, turns Ctrl+C into cancellation, and blocks on RunAsync, whose result becomes the exit
 * code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CyveTor.Client.Win.Migrator
{
    internal partial class Program
    {
        private static readonly Stopwatch AppStopwatch = Stopwatch.StartNew();

        private static int Main(string[] args)
        {
            // This is registered before anything else runs, so that a later load of AlphaFS.Dll
            // can reach the handler.
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;

            var sourceCancellationTokenSource = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) =>
            {
                // Setting Cancel keeps the process alive, so RunAsync can stop through the token
                // instead of being terminated.
                e.Cancel = true;
                sourceCancellationTokenSource.Cancel();
            };

            return RunAsync(args, sourceCancellationTokenSource.Token).Result;
        }

        private static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // For any other name, returning null leaves the runtime's normal failure in place.
                if (!args.Name.StartsWith("AlphaFS.Dll"))
                    return null;

                return GetAlpaFsAssembly();
            }
            catch (Exception ex)
            {
                var message = "An error occurred while resolving an assembly with the name " +
                              $"'{args.Name}'. The requesting assembly is {args.RequestingAssembly?.FullName}" +
                              $"; the message, which may indicate the error's cause, is:\n{ex}";

                Console.Error.WriteLine(message);

                return null;
            }
        }

        private static Assembly GetAlpaFsAssembly()
        {
            // The path is relative, so it resolves against the working directory, for example
            // Publish\AlphaFS\AlphaFS.Dll.dll.
            var directory = Path.Combine("Publish", "AlphaFS");
            var assemblyName = "AlphaFS.Dll";
            var file = new FileInfo(Path.Combine(directory, $"{assemblyName}.dll"));

            if (!file.Exists)
                throw new FileNotFoundException(file.FullName);

            return Assembly.LoadFrom(file.FullName);
        }
    }
}
