/*
 * Starts the THost stub on the sample tree and persons files. Console output is redirected into a
 * synchronized StringWriter, so tests can wait for lines the stub writes. Dispose waits for the
 * network to go idle and then restores the console. Console.Out is shared by the whole process, so
 * test parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Threading;
using BastionHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KeyGuard.Tests
{
    /// <summary>
    /// Заглушка ядра на примерах из stubs/Host/samples, с выводом в строку
    /// </summary>
    public sealed class THostRun : IDisposable
    {
        /// <summary>
        /// Found once, by walking up from the test binary folder.
        /// </summary>
        public static readonly string Samples = FindSamples();
        public readonly StringWriter Output = new StringWriter();
        public readonly THost Host;
        /// <summary>
        /// Captured at construction, before SetOut, so Dispose can restore the previous writer.
        /// </summary>
        private readonly TextWriter FConsole = Console.Out;
        private readonly TextWriter FSyncOutput;

        public THostRun(string ATreeFile = null, string APersonsFile = null)
        {
            // Text and Clear lock this wrapper before touching the StringWriter underneath.
            FSyncOutput = TextWriter.Synchronized(Output);
            Console.SetOut(FSyncOutput);
            // The host gets Console.Out, which at this point is the synchronized wrapper.
            Host = new THost(ATreeFile ?? Path.Combine(Samples, "tree.xml"), APersonsFile ?? Path.Combine(Samples, "persons.xml"), Console.Out);
            Host.Start();
        }

        public string Text { get { lock (FSyncOutput) return Output.ToString(); } }

        public void Clear()
        {
            lock (FSyncOutput)
                Output.GetStringBuilder().Clear();
        }

        /// <summary>
        /// Ждёт строку в выводе ядра
        /// </summary>
        public bool WaitFor(string AText, int ATimeoutMs = 5000)
        {
            // Searches all output since the start or the last Clear, so text written before this
            // call also matches.
            return SpinWait.SpinUntil(() => Text.Contains(AText), ATimeoutMs);
        }

        public void Dispose()
        {
            // Waits for network work to finish first, so late output still goes into Output and
            // not to the real console.
            Host.Core.WaitNetIdle();
            Console.SetOut(FConsole);
        }

        private static string FindSamples()
        {
            // Path.GetDirectoryName returns null above the root, which ends the loop. If no
            // stubs/Host/samples folder is found, the method throws.
            for (var LDir = AppDomain.CurrentDomain.BaseDirectory; LDir != null; LDir = Path.GetDirectoryName(LDir))
                if (Directory.Exists(Path.Combine(LDir, "stubs", "Host", "samples")))
                    return Path.Combine(LDir, "stubs", "Host", "samples");
            throw new DirectoryNotFoundException("stubs/Host/samples");
        }
    }
}
