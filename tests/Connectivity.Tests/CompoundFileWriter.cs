using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Connectivity.Tests
{
    /// <summary>
    /// Writes small compound (structured-storage) files for the tests: version 3, 512-byte
    /// sectors, streams under 4096 bytes in the mini stream and larger ones in sectors. Paths name storages with '/', such as
    /// "Global/ElemTable".
    /// </summary>
    internal static class CompoundFileWriter
    {
        /// <summary>
        /// NoStream has FreeSector's value. Directory ids and sector numbers use the same unsigned
        /// 32-bit markers.
        /// </summary>
        private const uint EndOfChain = 0xFFFFFFFE, FreeSector = 0xFFFFFFFF, FatSector = 0xFFFFFFFD, NoStream = 0xFFFFFFFF;

        private class Entry
        {
            public string Name; public byte Type; public byte[] Data = new byte[0];
            public uint Child = NoStream, Right = NoStream, Start = EndOfChain;
        }

        public static void Write(string path, IDictionary<string, byte[]> streams)
        {
            // Entry 0 is the root storage, type 5. Its Start and size later describe the mini
            // stream, not stream data.
            var entries = new List<Entry> { new Entry { Name = "Root Entry", Type = 5 } };
            // The empty path maps to the root, so top-level names get parent 0.
            var ids = new Dictionary<string, int> { { "", 0 } };
            foreach (var stream in streams)
            {
                var parent = 0;
                var parts = stream.Key.Split('/');
                for (var i = 0; i < parts.Length; i++)
                {
                    // The key is the path prefix. All streams under "Global" therefore share one
                    // "Global" storage entry.
                    var key = string.Join("/", parts, 0, i + 1);
                    int id;
                    if (!ids.TryGetValue(key, out id))
                    {
                        id = ids[key] = entries.Count;
                        // Only the last part is a stream (2). Every earlier part is a storage (1).
                        var entry = new Entry { Name = parts[i], Type = (byte)(i == parts.Length - 1 ? 2 : 1) };
                        // Siblings hang off each other's right link, which is a valid (if unbalanced) tree.
                        entry.Right = entries[parent].Child;
                        entries[parent].Child = (uint)id;
                        entries.Add(entry);
                    }
                    parent = id;
                }
                entries[parent].Data = stream.Value;
            }

            // The mini stream: each stream's data padded to 64-byte mini sectors.
            var mini = new MemoryStream();
            var miniFat = new List<uint>();
            foreach (var entry in entries)
            {
                // Empty streams keep Start at EndOfChain and take no mini sectors. Streams of 4096
                // bytes or more go to regular sectors.
                if (entry.Type != 2 || entry.Data.Length == 0 || entry.Data.Length >= 4096)
                    continue;
                entry.Start = (uint)miniFat.Count;
                // For example, 100 bytes take 2 mini sectors, with 28 bytes of padding.
                var count = (entry.Data.Length + 63) / 64;
                for (var i = 0; i < count; i++)
                    miniFat.Add(i == count - 1 ? EndOfChain : (uint)(miniFat.Count + 1));
                mini.Write(entry.Data, 0, entry.Data.Length);
                mini.Write(new byte[count * 64 - entry.Data.Length], 0, count * 64 - entry.Data.Length);
            }

            // Sector layout: 0 FAT, then the directory, the mini FAT and the mini stream.
            var dirSectors = (entries.Count + 3) / 4;
            // At least one sector, because the header always names a mini FAT at 1 + dirSectors.
            var miniFatSectors = Math.Max(1, (miniFat.Count + 127) / 128);
            var miniSectors = (int)(mini.Length + 511) / 512;
            var fat = new List<uint> { FatSector };
            // A sector's number equals its FAT index. Each new sector therefore links to the next
            // index, and the last one ends the chain.
            Action<int> chain = n => { for (var i = 0; i < n; i++) fat.Add(i == n - 1 ? EndOfChain : (uint)(fat.Count + 1)); };
            chain(dirSectors);
            chain(miniFatSectors);
            var miniStart = (uint)fat.Count;
            chain(miniSectors);
            entries[0].Start = miniSectors > 0 ? miniStart : EndOfChain;
            // Only the length matters here: the root's size field is the mini stream's size.
            entries[0].Data = new byte[mini.Length];
            var large = entries.FindAll(e => e.Type == 2 && e.Data.Length >= 4096);
            foreach (var entry in large)
            {
                entry.Start = (uint)fat.Count;
                chain((entry.Data.Length + 511) / 512);
            }
            // One 512-byte FAT sector holds 128 entries, and the header lists only sector 0 with
            // no DIFAT sectors.
            if (fat.Count > 128)
                throw new NotSupportedException("The test writer keeps to one FAT sector.");

            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 });
                w.Write(new byte[16]);
                // Minor version 0x3E, major version 3, then the byte order mark 0xFFFE.
                w.Write((ushort)0x3E); w.Write((ushort)3); w.Write((ushort)0xFFFE);
                // Sector shifts: 2^9 = 512-byte sectors and 2^6 = 64-byte mini sectors.
                w.Write((ushort)9); w.Write((ushort)6); w.Write(new byte[6]);
                // Directory sector count (0 for version 3), one FAT sector, directory at sector 1,
                // transaction signature 0, mini stream cutoff 4096.
                w.Write(0); w.Write(1); w.Write(1); w.Write(0); w.Write(4096);
                w.Write(1 + dirSectors); w.Write(miniFatSectors); w.Write(EndOfChain); w.Write(0);
                // The first header DIFAT slot points to the FAT in sector 0. The other 108 slots
                // are free.
                w.Write(0u);
                for (var i = 1; i < 109; i++) w.Write(FreeSector);

                Sector(w, fat, 128, FreeSector);
                foreach (var entry in entries)
                {
                    var name = Encoding.Unicode.GetBytes(entry.Name);
                    // The name field is 64 bytes of UTF-16. The zero padding supplies the
                    // terminator that the length below counts.
                    w.Write(name); w.Write(new byte[64 - name.Length]);
                    w.Write((ushort)(name.Length + 2)); w.Write(entry.Type); w.Write((byte)1);
                    // The left sibling is never used, because siblings chain through Right only.
                    w.Write(NoStream); w.Write(entry.Right); w.Write(entry.Child);
                    // CLSID (16), state bits (4), creation and modified times (8 each).
                    w.Write(new byte[36]);
                    w.Write(entry.Start); w.Write((ulong)entry.Data.Length);
                }
                for (var i = entries.Count; i < dirSectors * 4; i++)
                {
                    // Unused slots: zeroed name, length, type and colour; three NoStream ids; then
                    // 48 zero bytes for CLSID, state, times, start and size.
                    w.Write(new byte[68]); w.Write(NoStream); w.Write(NoStream); w.Write(NoStream); w.Write(new byte[48]);
                }
                Sector(w, miniFat, miniFatSectors * 128, FreeSector);
                w.Write(mini.ToArray());
                // Pads the mini stream to whole sectors so that the large streams start where the
                // FAT says.
                w.Write(new byte[miniSectors * 512 - mini.Length]);
                foreach (var entry in large)
                {
                    w.Write(entry.Data);
                    // For example, 5000 bytes get 120 padding bytes (5000 % 512 = 392), ending on
                    // a sector boundary at 5120.
                    w.Write(new byte[(512 - entry.Data.Length % 512) % 512]);
                }
            }
        }

        /// <summary>
        /// Writes exactly count entries and fills the slots past the list with fill.
        /// </summary>
        private static void Sector(BinaryWriter w, List<uint> values, int count, uint fill)
        {
            for (var i = 0; i < count; i++)
                w.Write(i < values.Count ? values[i] : fill);
        }
    }
}
