/*
 * Starts the worker executable under mono with all streams redirected, writes every input line at
 * once and closes input. After the worker exits, it keeps only the output lines recognized as
 * tagged responses. Paths to built binaries are derived from this test assembly's own
 * bin/<Configuration> folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SelroLia.DOCs.FileConversionShared.Serializers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;

namespace SelroLia.DOCs.Tests.Part038
{
    /// <summary>
    /// Runs SelroLia.DOCs.FileConversionWorker.exe under Mono the way the conversion service does:
    /// one InitArgs line, then request lines, answered one response line each.
    /// </summary>
    internal static class WorkerProcess
    {
        public static string RepositoryRoot
        {
            get
            {
                // tests/SelroLia.DOCs.Tests/bin/<Configuration>
                var binDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                // Four levels up: for root/tests/SelroLia.DOCs.Tests/bin/Debug this gives root.
                return Path.GetFullPath(Path.Combine(binDir, "..", "..", "..", ".."));
            }
        }

        /// <summary>
        /// The last folder of the base directory, for example "Debug", so other parts are looked up
        /// in the same build configuration.
        /// </summary>
        public static string Configuration => Path.GetFileName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        public static string BinOf(string partFolder, string fileName) =>
            Path.Combine(RepositoryRoot, partFolder, "bin", Configuration, fileName);

        /// <summary>
        /// Writes the input lines, closes standard input and returns the response lines with the
        /// exit code.
        /// </summary>
        public static (List<WorkerResponse> Responses, int ExitCode) Run(IDictionary<string, string> environment, params string[] inputLines)
        {
            // The executable path is quoted so a path with spaces stays one argument to mono.
            var startInfo = new ProcessStartInfo("mono", "\"" + BinOf("038_SelroLia", "SelroLia.DOCs.FileConversionWorker.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var variable in environment)
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;

            using (var process = Process.Start(startInfo))
            {
                // Both output streams are read asynchronously before any input is written, so a
                // full pipe cannot block the worker while this method is still writing.
                var output = process.StandardOutput.ReadToEndAsync();
                // Standard error is drained only to keep the worker from blocking; its text is not
                // used.
                process.StandardError.ReadToEndAsync();
                try
                {
                    foreach (var line in inputLines)
                        process.StandardInput.WriteLine(line);
                    // Closing input gives the worker end of input, so it stops even if no exit
                    // command was sent.
                    process.StandardInput.Close();
                }
                catch (IOException)
                {
                    // The worker stops reading after a failed start.
                }

                // Waits up to 120 seconds; a worker still running is killed and the test fails
                // with a timeout.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("The worker did not exit");
                }

                var responses = new List<WorkerResponse>();
                // After exit the read has reached end of stream, so Result holds the whole output;
                // splitting on '\n' can leave '\r' and spaces, which Trim removes before
                // deserializing.
                foreach (var line in output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Untagged lines such as runtime or log messages are skipped rather than
                    // treated as responses.
                    if (ConversionSerializationService.IsValidWorkerResponse(line))
                        responses.Add(ConversionSerializationService.Deserialize<WorkerResponse>(line.Trim()));
                }
                return (responses, process.ExitCode);
            }
        }
    }
}
