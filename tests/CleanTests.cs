/*
 * xUnit tests for Describe and Clean that build small SEG-Y files in a temporary directory and
 * compare each output file byte for byte with a file built by the same Segy helper. Headers carry
 * a byte pattern, and only the format code and the samples differ, so equal files show that the
 * headers pass through unchanged. xUnit creates a new class instance for each test, so each test
 * gets its own directory, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PreCleanSegy
{
    public class CleanTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps tests from sharing files.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a SEG-Y file of traces of the given number of samples, with its headers filled
        /// with a byte pattern and the samples given as big-endian 4-byte words.
        /// </summary>
        private string Segy(string name, int format, int samples, params uint[] words)
        {
            // Every caller passes a whole number of traces; for example, 8 words at 4 samples make
            // 2 traces.
            int traces = words.Length / samples;
            // The pattern i % 251 fills every header byte, so a dropped, shifted or rewritten byte
            // breaks the comparison.
            byte[] file = Enumerable.Range(0, 3600 + traces * (240 + 4 * samples)).Select(i => (byte)(i % 251)).ToArray();
            // 2000 at offset 3216 is the sample interval that Describe prints.
            BigEndian(file, 3216, 2000, 2);
            BigEndian(file, 3220, (uint)samples, 2);
            BigEndian(file, 3224, (uint)format, 2);
            for (int i = 0; i < words.Length; i++)
            {
                // Sample i belongs to trace i / samples and comes after the headers of all traces
                // up to its own. With 4 samples, i = 5 lands at 3600 + 2·240 + 20 = 4100.
                BigEndian(file, 3600 + (i / samples + 1) * 240 + 4 * i, words[i], 4);
            }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, file);
            return path;
        }

        private static void BigEndian(byte[] file, int offset, uint value, int length)
        {
            // Writes from the last byte backwards with the low byte last, so 5 over two bytes
            // gives 00 05.
            for (int i = length - 1; i >= 0; i--, value >>= 8)
            {
                file[offset + i] = (byte)value;
            }
        }

        [Fact]
        public void OpenDescribesTheTraces()
        {
            string path = Segy("line1.sgy", 1, 4, new uint[8]);
            Assert.Equal("line1.sgy: 2 traces of 4 samples at 2000 µs, IBM float", Form1.Describe(path));
        }

        [Fact]
        public void CleansIbmToIeeeThroughACentredOperator()
        {
            // IBM 1, 2, 3, 4 and -1, 0.5, 0, 2.
            string input = Segy("ibm.sgy", 1, 4, 0x41100000, 0x41200000, 0x41300000, 0x41400000, 0xC1100000, 0x40800000, 0, 0x41200000);
            string output = Path.Combine(dir, "out.sgy");

            // z[i] = 1 x[i+1] + 2 x[i] + 3 x[i-1], missing samples beyond the edges counting as 0.
            Assert.Equal(2, Form1.Clean(input, output, " 1  2\t3 ", 5));

            // The second trace, -1, 0.5, 0, 2, gives -1.5, -2, 3.5, 4 through the same operator.
            // The expected file is built with format 5, matching the patched header.
            byte[] expected = File.ReadAllBytes(Segy("expected.sgy", 5, 4, Bits(4f), Bits(10f), Bits(16f), Bits(17f), Bits(-1.5f), Bits(-2f), Bits(3.5f), Bits(4f)));
            Assert.Equal(expected, File.ReadAllBytes(output));
        }

        [Fact]
        public void SavesIeeeUnfilteredAsIbm()
        {
            string input = Segy("ieee.sgy", 5, 4, Bits(1f), Bits(-1f), Bits(0.5f), Bits(-118.625f));
            string output = Path.Combine(dir, "out.sgy");

            // An empty operator with format 1 tests the IEEE-to-IBM conversion alone.
            Assert.Equal(1, Form1.Clean(input, output, "", 1));

            byte[] expected = File.ReadAllBytes(Segy("expected.sgy", 1, 4, 0x41100000, 0xC1100000, 0x40800000, 0xC276A000));
            Assert.Equal(expected, File.ReadAllBytes(output));
        }

        [Fact]
        public void RefusesAndWritesNothing()
        {
            string output = Path.Combine(dir, "out.sgy");
            string shortFile = Path.Combine(dir, "short.sgy");
            File.WriteAllBytes(shortFile, new byte[3599]);

            // Covers the three refusals: a file too short for the headers, format code 2, and an
            // unparseable coefficient.
            Assert.Throws<InvalidDataException>(() => Form1.Clean(shortFile, output, "", 5));
            Assert.Throws<InvalidDataException>(() => Form1.Clean(Segy("int.sgy", 2, 1, 7), output, "", 5));
            FormatException badCoefficient = Assert.Throws<FormatException>(() => Form1.Clean(Segy("ibm.sgy", 1, 1, 0), output, "0.5 0,25", 5));
            Assert.Contains("\"0,25\"", badCoefficient.Message);
            // Holds because each refusal happens before Clean creates the output file.
            Assert.False(File.Exists(output));
        }

        private static uint Bits(float value)
        {
            // GetBytes and ToUInt32 use the same native byte order, so this yields the float's bit
            // pattern as an integer for Segy to write big-endian.
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }
    }
}
