/*
 * Checks HexDumpConverter rules by writing source text to temporary files, running Convert, and
 * reading back what ended up in the destination file.
 */
using System;
using System.IO;
using Xunit;

namespace HexStreamConverter.Tests
{
    /// <summary>
    /// Правила конвертера на временных файлах.
    /// </summary>
    public class HexDumpConverterTests
    {
        /// <summary>
        /// Конвертирует текст источника и возвращает текст результата.
        /// </summary>
        private static string Convert(string source, string existingDest = null)
        {
            string sourceFile = Path.GetTempFileName();
            string destFile = Path.GetTempFileName();
            File.WriteAllText(sourceFile, source);
            if (existingDest != null)
                File.WriteAllText(destFile, existingDest);
            // The using block disposes the converter before the destination file is read back.
            using (var converter = new HexDumpConverter(sourceFile, destFile))
                converter.Convert();
            string dest = File.ReadAllText(destFile);
            File.Delete(sourceFile);
            File.Delete(destFile);
            return dest;
        }

        [Fact]
        public void KeepsFirstTwoLinesAndReplacesLowerCaseHexPrefixAfterThem()
        {
            string nl = Environment.NewLine;
            // The first two lines are copied as they are. Later lines get lower-case "&h" turned
            // into "0x", while "&H04" stays, and every output line ends with Environment.NewLine.
            Assert.Equal("a &h01," + nl + "b &h02," + nl + "c 0x03, &H04," + nl + "0xFF" + nl,
                Convert("a &h01,\r\nb &h02,\r\nc &h03, &H04,\r\n&hFF\r\n"));
        }

        /// <summary>
        /// An empty source gives an empty file, and a two-line source is only copied, gaining a
        /// newline after its last line.
        /// </summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("&h01\n&h02", "&h01\n&h02\n")]
        public void ConvertsShortSources(string source, string expected)
        {
            Assert.Equal(expected.Replace("\n", Environment.NewLine), Convert(source));
        }

        [Fact]
        public void OverwritesLongerDestination()
        {
            // A 100-character destination ends up holding just "x" and a newline, so no old
            // content is left after it.
            Assert.Equal("x" + Environment.NewLine, Convert("x", new string('y', 100)));
        }
    }
}
