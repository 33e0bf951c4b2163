/*
 * Drives the optimiser engine over small JPEGs written to a per-test temporary folder, checking
 * the status it returns and the bytes it writes. Each test goes through Optimize, which writes the
 * input, opens the library and an optimiser, runs OptimizeEx with the given cancel callback and
 * reads back any output file. JpegWithExif also serves the scanner tests as their JPEG attachment,
 * so its 26 removable bytes show up in their totals too.
 */
using System;
using System.IO;
using System.Linq;
using Valmeria.NXPowerLite;
using Xunit;

namespace BackEnd.Tests.Optimizer
{
    public class OptimizerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, so each test gets its own uniquely named
        /// folder, and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>A small JPEG: SOI, APP0 (JFIF), APP1 (EXIF, 20 bytes), COM (6 bytes), DQT, SOS with data, EOI.</summary>
        internal static byte[] JpegWithExif()
        {
            return new byte[] { 0xFF, 0xD8 }
                .Concat(new byte[] { 0xFF, 0xE0, 0x00, 0x07, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00 })
                .Concat(new byte[] { 0xFF, 0xE1, 0x00, 0x12, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }.Concat(Enumerable.Repeat((byte)7, 10)))
                .Concat(new byte[] { 0xFF, 0xFE, 0x00, 0x04, (byte)'h', (byte)'i' })
                .Concat(new byte[] { 0xFF, 0xDB, 0x00, 0x04, 1, 2 })
                .Concat(new byte[] { 0xFF, 0xDA, 0x00, 0x04, 3, 4, 9, 9, 9, 9, 0xFF, 0xD9 })
                .ToArray();
        }

        /// <summary>
        /// A null input writes no file, so the engine is asked to read an in.jpg that does not
        /// exist in the fresh folder.
        /// </summary>
        private NXStatus Optimize(byte[] input, bool allowRemoveMetadata, Valmeria.NXPowerLite.Optimizer.NXCancelCallback cancel, out byte[] output)
        {
            string inFile = Path.Combine(_folder, "in.jpg"), outFile = Path.Combine(_folder, "out.jpg");
            if (input != null)
            {
                File.WriteAllBytes(inFile, input);
            }
            uint progressCalls = 0;
            // The library object is created before the optimiser and disposed after it; the output
            // file is read while both are still open.
            using (new OptimizerLibrary(3, 0))
            using (var optimizer = new Valmeria.NXPowerLite.Optimizer())
            {
                optimizer.AllowRemoveMetadataJPEG = allowRemoveMetadata;
                NXStatus status = optimizer.OptimizeEx(inFile, outFile, (total, done) => progressCalls++, cancel);
                // Null when the engine left no output file, as after a cancellation.
                output = File.Exists(outFile) ? File.ReadAllBytes(outFile) : null;
                return status;
            }
        }

        /// <summary>
        /// Worked number: 26 is the 20-byte APP1 segment plus the 6-byte COM segment; with removal
        /// off the length must stay the same.
        /// </summary>
        [Theory]
        [InlineData(true, 26)]
        [InlineData(false, 0)]
        public void JpegMetadataIsRemovedOnlyWhenAllowed(bool allowRemoveMetadata, int bytesRemoved)
        {
            byte[] input = JpegWithExif();
            byte[] output;

            Assert.Equal(NXStatus.NX_SUCCESS, Optimize(input, allowRemoveMetadata, () => false, out output));

            Assert.Equal(input.Length - bytesRemoved, output.Length);
            // The bytes for E and h occur in the input only inside the EXIF and comment segments,
            // so both being absent shows that both segments went; with removal off they remain and
            // the check is false.
            Assert.Equal(allowRemoveMetadata, output.All(b => b != (byte)'E') && output.All(b => b != (byte)'h'));
        }

        [Fact]
        public void CancelCallbackGivesUserCancelled()
        {
            byte[] output;
            // A callback that answers true on every call cancels the run, and no output file may
            // be left behind.
            Assert.Equal(NXStatus.NX_USER_CANCELLED, Optimize(JpegWithExif(), true, () => true, out output));
            Assert.Null(output);
        }

        [Theory]
        [InlineData(null)]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0x40, 0x00, 1 })]
        public void UnreadableInputGivesCorruptStatus(byte[] input)
        {
            byte[] output;
            Assert.Equal(NXStatus.FILE_IS_CORRUPT, Optimize(input, true, () => false, out output));
        }

        [Fact]
        public void FailingEngineCallBecomesNXPowerLiteException()
        {
            // The engine refuses an optimiser before it is initialised.
            Assert.Throws<NXPowerLiteException>(() => new Valmeria.NXPowerLite.Optimizer());
        }
    }
}
