using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// A program run under Mono as a user runs it in a terminal: in script's pseudo-terminal, where
    /// Ctrl+C stops it. script's shell is replaced by the program (exec), so the exit code is the
    /// program's.
    /// </summary>
    internal sealed class ConsoleProgram : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        private ConsoleProgram(string program, string arguments, string workingDirectory, IDictionary<string, string> environment)
        {
            var startInfo = new ProcessStartInfo("script", "-qfec \"exec mono '" + program + "' " + arguments + "\" /dev/null")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory,
            };
            startInfo.EnvironmentVariables["SHELL"] = "/bin/sh";
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var variable in environment ?? new Dictionary<string, string>())
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;

            _process = Process.Start(startInfo);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>
        /// Starts the program (with the environment variables given) and waits until it listens on
        /// the port.
        /// </summary>
        public static ConsoleProgram Start(string program, int port, string workingDirectory, string arguments = "", IDictionary<string, string> environment = null)
        {
            var started = new ConsoleProgram(program, arguments, workingDirectory, environment);
            if (!started.WaitForPort(port, TimeSpan.FromSeconds(90)))
            {
                string output = started.Output;
                started.Dispose();
                throw new InvalidOperationException(program + " does not listen on port " + port + ":\n" + output);
            }

            return started;
        }

        public string Output
        {
            get
            {
                lock (_output)
                    return _output.ToString();
            }
        }

        /// <summary>
        /// Ctrl+C in the program's terminal; its exit code and everything it wrote.
        /// </summary>
        public (int ExitCode, string Output) Stop()
        {
            _process.StandardInput.Write('\u0003');
            _process.StandardInput.Flush();
            if (!_process.WaitForExit(60000))
                throw new TimeoutException("The program did not stop on Ctrl+C:\n" + Output);
            _process.WaitForExit();
            return (_process.ExitCode, Output);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit(10000);
            _process.Dispose();
        }

        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private bool WaitForPort(int port, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < timeout && !_process.HasExited)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return true;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(300);
                }
            }

            return false;
        }
    }
}
