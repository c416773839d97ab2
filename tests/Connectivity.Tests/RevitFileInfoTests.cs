using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Autodesk.Revit.IO;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Part 003: RevitFileInfo.Extract over compound files written by the test.</summary>
    public class RevitFileInfoTests : IDisposable
    {
        /// <summary>
        /// A unique path per test instance; File.Delete in Dispose does not throw when the file was
        /// never written.
        /// </summary>
        private readonly string m_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rvt");

        public void Dispose()
        {
            File.Delete(m_path);
        }

        /// <summary>
        /// Layout: an int version, then each field in order; a string is its int character count
        /// followed by UTF-16 bytes, e.g. "jdoe" is 4 then 8 bytes; bools and bytes take one byte,
        /// any other value an int.
        /// </summary>
        private static byte[] BasicFileInfo(int version, params object[] fields)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(version);
            foreach (var field in fields)
            {
                var text = field as string;
                if (text != null)
                {
                    // The prefix counts characters, not bytes.
                    w.Write(text.Length);
                    w.Write(Encoding.Unicode.GetBytes(text));
                }
                else if (field is bool) w.Write((bool)field);
                else if (field is byte) w.Write((byte)field);
                else w.Write((int)field);
            }
            return stream.ToArray();
        }

        private void WriteModel(byte[] basicFileInfo)
        {
            CompoundFileWriter.Write(m_path, new Dictionary<string, byte[]>
                { { "Global/ElemTable", new byte[5000] }, { "BasicFileInfo", basicFileInfo } });
        }

        [Fact]
        public void ExtractReadsACurrentVersionStream()
        {
            WriteModel(BasicFileInfo(14, true, (byte)1, "jdoe", @"BIM 360://Project/Central.rvt", "2024",
                "20230308_1635(x64)", @"C:\Models\Local.rvt", 20230308, true, Guid.NewGuid().ToString(), "DEU", false));

            var info = RevitFileInfo.Extract(m_path);

            Assert.True(info.IsWorkshared);
            Assert.True(info.IsLocal);
            Assert.False(info.IsCentral);
            Assert.Equal("jdoe", info.Username);
            Assert.Equal("Cloud Models://Project/Central.rvt", info.CentralPath);
            Assert.Equal("2024", info.Format);
            Assert.Equal(@"C:\Models\Local.rvt", info.LastSavedPath);
            Assert.Equal(".rvt", info.LastSavedFileExtension);
            Assert.Equal(Language.German, info.LanguageWhenSaved);
        }

        [Fact]
        public void ExtractTakesTheYearFromAnOldVersionsReleaseName()
        {
            // An old stream stops after the release name; Format takes the year before the
            // parenthesis, and the absent fields read as null or Unknown.
            WriteModel(BasicFileInfo(0, false, (byte)0, "jdoe", "", "2008 (1122)"));

            var info = RevitFileInfo.Extract(m_path);

            Assert.False(info.IsWorkshared);
            Assert.False(info.IsCentral);
            Assert.Equal("2008", info.Format);
            Assert.Null(info.LastSavedPath);
            Assert.Equal(Language.Unknown, info.LanguageWhenSaved);
        }

        [Fact]
        public void ExtractRejectsFilesItCannotRead()
        {
            // Nothing has been written to the path yet.
            Assert.Throws<FileNotFoundException>(() => RevitFileInfo.Extract(m_path));

            File.WriteAllText(m_path, "not a compound file");
            Assert.Throws<NotSupportedException>(() => RevitFileInfo.Extract(m_path));

            // A workshare state past the known ones marks the stream as corrupt.
            WriteModel(BasicFileInfo(0, true, (byte)9, "jdoe", "", "2008 (1122)"));
            // A corrupt stream yields null rather than an exception.
            Assert.Null(RevitFileInfo.Extract(m_path));
        }
    }
}
