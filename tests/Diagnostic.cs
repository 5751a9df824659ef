using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace ConsoleScratchpad.Tests
{
    /// <summary>
    /// The built program on the stand-in library, started as `make run` starts it, inside a
    /// terminal given by util-linux script. Keys go in on script's standard input.
    /// </summary>
    sealed class Diagnostic : IDisposable
    {
        const string Command = "LD_LIBRARY_PATH=stubs dotnet src/bin/Debug/net10.0/ConsoleScratchpad.dll";
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public Diagnostic()
        {
            var start = new ProcessStartInfo("script", new[] { "-qfec", Command, "/dev/null" })
            {
                WorkingDirectory = FindRoot(),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(start);
            new Thread(Read) { IsBackground = true }.Start();
        }

        public Process Process => process;

        public void Send(string keys)
        {
            process.StandardInput.Write(keys);
            process.StandardInput.Flush();
        }

        /// <summary>Waits for text after what was read before, and returns all up to its end.</summary>
        public string Until(string text)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (true)
            {
                lock (output)
                {
                    string seen = output.ToString(mark, output.Length - mark);
                    int at = seen.IndexOf(text, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        mark += at + text.Length;
                        return seen.Substring(0, at + text.Length);
                    }
                    if (DateTime.UtcNow > deadline)
                        Assert.Fail($"\"{text}\" not printed; printed since: \"{seen}\"");
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>Sends the keys and returns what they print through the end of the line that starts with last.</summary>
        public string Reply(string keys, string last)
        {
            Send(keys);
            return Until(last) + Until("\n");
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(entireProcessTree: true);
            process.Dispose();
        }

        void Read()
        {
            var buffer = new char[4096];
            int count;
            while ((count = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (output) output.Append(new string(buffer, 0, count).Replace("\r", ""));
            }
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Makefile"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
