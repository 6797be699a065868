// Stand-in for the JumpList library (not served): reads the DestList stream of an automatic-destination jump list.
using System.Text;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        /// <summary>Reads an *.automaticDestinations-ms file: a compound file whose DestList stream lists the recent items.</summary>
        public static Automatic.AutomaticDestination LoadAutoJumplist(string path)
        {
            using var root = RootStorage.OpenRead(path);
            using var stream = root.OpenStream("DestList");
            var data = new byte[stream.Length];
            stream.ReadExactly(data);
            return new Automatic.AutomaticDestination(Automatic.AutomaticDestination.ReadDestList(data));
        }
    }
}

namespace JumpList.Automatic
{
    /// <summary>One recent item of a jump list: its path and when it was last used.</summary>
    public record DestListEntry(string Path, DateTimeOffset LastModified);

    public class AutomaticDestination
    {
        public AutomaticDestination(IReadOnlyList<DestListEntry> destListEntries)
        {
            DestListEntries = destListEntries;
        }

        public IReadOnlyList<DestListEntry> DestListEntries { get; }

        /// <summary>
        /// The DestList stream: a 32-byte header (version, entry count, ...), then the entries. An entry holds the
        /// last-use FILETIME at 100 and the path's length in characters at 112, the UTF-16 path following; from
        /// version 3 on, the length is at 128 and four bytes follow the path.
        /// </summary>
        internal static IReadOnlyList<DestListEntry> ReadDestList(byte[] data)
        {
            var version = BitConverter.ToInt32(data, 0);
            var count = BitConverter.ToInt32(data, 4);
            var lengthOffset = version >= 3 ? 128 : 112;
            var trailer = version >= 3 ? 4 : 0;
            var entries = new List<DestListEntry>(count);
            for (int i = 0, offset = 32; i < count && offset + lengthOffset + 2 <= data.Length; i++)
            {
                var lastModified = DateTimeOffset.FromFileTime(BitConverter.ToInt64(data, offset + 100));
                var length = BitConverter.ToUInt16(data, offset + lengthOffset);
                var path = Encoding.Unicode.GetString(data, offset + lengthOffset + 2, length * 2);
                entries.Add(new DestListEntry(path, lastModified));
                offset += lengthOffset + 2 + length * 2 + trailer;
            }
            return entries;
        }
    }
}
