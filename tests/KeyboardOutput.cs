using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace VoiceAutocadPC.Tests
{
    /// <summary>
    /// Takes the console, where the keyboard stand-in writes what it presses and types, while a
    /// test runs, and puts the window named in front.
    /// </summary>
    sealed class KeyboardOutput : TextWriter
    {
        public const string AutoCad = "Drawing1.dwg - AutoCAD 2024";

        private readonly StringBuilder text = new StringBuilder();
        private readonly TextWriter original = Console.Out;

        /// <summary>
        /// While reset, whatever writes to the console waits, as if it were still pressing keys.
        /// </summary>
        public readonly ManualResetEventSlim Open = new ManualResetEventSlim(true);

        public KeyboardOutput(string foregroundWindow = AutoCad)
        {
            Environment.SetEnvironmentVariable("FOREGROUND_WINDOW", foregroundWindow);
            Console.SetOut(this);
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            Open.Wait();
            lock (text) text.Append(value);
        }

        /// <summary>
        /// Waits until the lines have been written one after another, and returns all that was
        /// written.
        /// </summary>
        public string WaitFor(params string[] lines)
        {
            string expected = string.Join(Environment.NewLine, lines) + Environment.NewLine;
            Stopwatch waited = Stopwatch.StartNew();
            while (waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                lock (text)
                {
                    string written = text.ToString();
                    if (written.Contains(expected))
                    {
                        return written;
                    }
                }
                Thread.Sleep(10);
            }
            lock (text) Assert.Fail("Not written: " + expected + "\nWritten:\n" + text);
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            Console.SetOut(original);
            Environment.SetEnvironmentVariable("FOREGROUND_WINDOW", null);
            base.Dispose(disposing);
        }
    }
}
