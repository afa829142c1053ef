/*
 * Runs the program's entry point and helpers against temporary files while capturing console
 * output, then checks the written ciphertext lines, the usage message, the self-check output and
 * hex parsing errors. RunCaptured swaps Console.Out around each call, and RunMain reaches Main
 * through reflection.
 */
using System;
using System.IO;
using Xunit;

namespace SpeckOracle.Tests
{
    // All tests that swap Console.Out live in this one class, so they never run in parallel.
    public class ProgramTests
    {
        private static string RunCaptured(Action action)
        {
            var original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally keeps later tests writing to the real console even when the
                // action throws.
                Console.SetOut(original);
            }
            return writer.ToString();
        }

        private static void RunMain(params string[] args)
        {
            // Main's string[] is passed as the only element of the argument array, and any
            // exception Main throws arrives wrapped in TargetInvocationException.
            typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void EncryptJobWritesCiphertextPairsAndSkipsMalformedLines()
        {
            var inpath = Path.GetTempFileName();
            var outpath = inpath + ".out";
            // Only the two-field lines should reach the output file; the empty, one-field and
            // three-field lines are expected to produce nothing.
            File.WriteAllLines(inpath, new[] { "00000000 00000001", "", "ABCDEF01 12345678", "00000000", "00000000 00000001 00000002" });

            var output = RunCaptured(() => RunMain(inpath, outpath));

            Assert.Equal(new[] { "17c81650 111dc20f", "8a30ff79 c721ee97" }, File.ReadAllLines(outpath));
            Assert.Contains($"{inpath} was encrypted and saved to {outpath}", output);

            // A field that is not whole hex stops the job, but the lines written before it are kept.
            File.WriteAllLines(inpath, new[] { "00000000 00000001", "ABC 12345678" });
            // ThrowsAny is needed because reflection wraps the real exception rather than letting
            // it through unchanged.
            Assert.ThrowsAny<Exception>(() => RunCaptured(() => RunMain(inpath, outpath)));
            Assert.Equal(new[] { "17c81650 111dc20f" }, File.ReadAllLines(outpath));
            File.Delete(inpath);
            File.Delete(outpath);
        }

        [Fact]
        public void WrongArgumentCountPrintsUsageAndWritesNothing()
        {
            // A fresh GUID name means the file cannot already exist, so the File.Exists check
            // shows that Main wrote nothing.
            var outpath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            var output = RunCaptured(() => RunMain(outpath));

            Assert.Contains("[usage] SpeckOracle <input_filepath> <output_filepath>", output);
            Assert.False(File.Exists(outpath));
        }

        [Fact]
        public void SelfCheckPassesThePublishedTestVector()
        {
            var output = RunCaptured(Program.Test);

            // Splitting on the phrase gives one more piece than there are matches, so this asserts
            // exactly two passes.
            Assert.Equal(2, output.Split("TestVector passed").Length - 1);
            Assert.DoesNotContain("FAILED", output);
        }

        [Fact]
        public void OddLengthHexThrows()
        {
            // Assert.Throws requires this exact exception type, not a subclass.
            Assert.Throws<ArgumentOutOfRangeException>(() => Program.StringToByteArray("abc"));
        }
    }
}
