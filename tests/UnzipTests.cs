/*
 * Builds a small zip archive in memory and reads it through the native unzip API, opened from
 * memory, from a file name or from a file handle. Zip writes each item's local header and data
 * into one stream while collecting central-directory records in a second one. It then appends that
 * directory and an end record pointing back to it; items 1 and 3 are deflated and the rest are
 * stored. The tests list items, find them by name, unzip them into buffers and files, and check
 * the codes for damaged, missing and null input.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

public unsafe class UnzipTests
{
    /// <summary>
    /// The trailing slash marks the folder entry, which has no data.
    /// </summary>
    static readonly string[] names = { "stored.txt", "deflated.txt", "folder/", "folder/inner.txt" };

    static readonly byte[][] contents =
    {
        Encoding.ASCII.GetBytes("kept as it is"),
        Encoding.ASCII.GetBytes(string.Concat(System.Linq.Enumerable.Repeat("deflated line of the item\n", 200))),
        new byte[0],
        Encoding.ASCII.GetBytes("the file inside the folder"),
    };

    // 2024-05-06 10:20:30 as DOS time and date
    const ushort dosTime = (10 << 11) | (20 << 5) | 15, dosDate = (44 << 9) | (5 << 5) | 6;

    static uint Crc(byte[] data)
    {
        fixed (byte* p = data)
        {
            // A CRC-32 starting from 0, the value stored in both headers.
            return Module1.crc32(0u, p, (uint)data.Length);
        }
    }

    // the fields that the local and the central header share, from the method to the name's length
    static void Common(BinaryWriter w, ushort method, byte[] content, int packedLength, int nameLength)
    {
        // BinaryWriter writes little-endian, as zip headers need.
        w.Write(method);
        w.Write(dosTime);
        w.Write(dosDate);
        w.Write(Crc(content));
        w.Write(packedLength);
        w.Write(content.Length);
        w.Write((ushort)nameLength);
    }

    static byte[] Zip()
    {
        var file = new MemoryStream();
        var central = new MemoryStream();
        var w = new BinaryWriter(file);
        var c = new BinaryWriter(central);
        for (int i = 0; i < names.Length; i++)
        {
            byte[] packed = contents[i];
            // 8 is deflate and 0 is stored, the zip method codes.
            ushort method = (ushort)(i == 1 || i == 3 ? 8 : 0);
            if (method == 8)
            {
                var raw = new MemoryStream();
                // Raw deflate without a zlib header, as zip stores it; leaveOpen keeps raw usable
                // after disposing the deflater flushes it.
                using (var deflater = new DeflateStream(raw, CompressionMode.Compress, true))
                {
                    deflater.Write(contents[i], 0, contents[i].Length);
                }
                packed = raw.ToArray();
            }
            // The local header's offset, recorded for the central record.
            uint offset = (uint)file.Length;
            byte[] name = Encoding.ASCII.GetBytes(names[i]);
            w.Write(0x04034b50u);
            // Version needed 20, then flags 0.
            w.Write((ushort)20);
            w.Write((ushort)0);
            Common(w, method, contents[i], packed.Length, name.Length);
            // Extra field length 0.
            w.Write((ushort)0);
            w.Write(name);
            w.Write(packed);
            c.Write(0x02014b50u);
            c.Write((ushort)20);
            c.Write((ushort)20);
            c.Write((ushort)0);
            Common(c, method, contents[i], packed.Length, name.Length);
            // Extra and comment lengths, disk number and internal attributes, all zero.
            c.Write(new byte[8]);
            // External attributes: 0x10 marks the folder as a directory and 0x20 marks the files.
            c.Write(i == 2 ? 0x10u : 0x20u);
            c.Write(offset);
            c.Write(name);
        }
        uint start = (uint)file.Length;
        w.Write(central.ToArray());
        w.Write(0x06054b50u);
        // Both disk numbers, then the entry counts for this disk and in total, the directory size,
        // its start and the comment length.
        w.Write(0);
        w.Write((ushort)names.Length);
        w.Write((ushort)names.Length);
        w.Write((uint)central.Length);
        w.Write(start);
        w.Write((ushort)0);
        return file.ToArray();
    }

    /// <summary>
    /// Mode 3 opens from a memory buffer; the other tests use 2 for a file name and 1 for a handle.
    /// </summary>
    static HZIP__* Open(byte[] zip) => Module1.OpenZipU(ZLibTests.Low(zip), (uint)zip.Length, 3u);

    static string[] List(HZIP__* hz)
    {
        byte* ze = stackalloc byte[300];
        // Index -1 describes the whole archive, and its first int is the item count.
        Assert.Equal(0u, Module1.GetZipItemA(hz, -1, (ZIPENTRY*)ze));
        var listed = new string[*(int*)ze];
        for (int i = 0; i < listed.Length; i++)
        {
            Assert.Equal(0u, Module1.GetZipItemA(hz, i, (ZIPENTRY*)ze));
            // Each line holds the name at offset 4, the directory bit from the attributes at 264
            // and the size at 296.
            listed[i] = $"{HostTests.Text((sbyte*)ze + 4)} {*(int*)&ze[264] & 0x10} {*(int*)&ze[296]}";
        }
        return listed;
    }

    [Fact]
    public void ListsItemsFromMemory()
    {
        HZIP__* hz = Open(Zip());
        Assert.True(Module1.IsZipHandleU(hz));
        // "kept as it is" is 13 bytes, and 200 lines of 26 characters make 5200.
        Assert.Equal(new[] { "stored.txt 0 13", "deflated.txt 0 5200", "folder/ 16 0", "folder/inner.txt 0 26" }, List(hz));
        Assert.Equal(0u, Module1.CloseZipU(hz));
    }

    [Fact]
    public void FindsByNameIgnoringCaseWhenAsked()
    {
        HZIP__* hz = Open(Zip());
        byte* ze = stackalloc byte[300];
        int index;
        // A case-sensitive search misses with 0x500 and sets index to -1.
        Assert.Equal(0x500u, Module1.FindZipItemA(hz, HostTests.Ansi("FOLDER/Inner.txt"), false, &index, (ZIPENTRY*)ze));
        Assert.Equal(-1, index);
        byte* buf = (byte*)Module1.malloc(100u);
        Assert.Equal(0u, Module1.UnzipItem(hz, 0, buf, 100u, 3u));
        Assert.Equal(contents[0], HostTests.Bytes(buf, contents[0].Length));
        // Ignoring case finds item 3 and returns its stored lowercase name.
        Assert.Equal(0u, Module1.FindZipItemA(hz, HostTests.Ansi("FOLDER/Inner.txt"), true, &index, (ZIPENTRY*)ze));
        Assert.Equal(3, index);
        Assert.Equal("folder/inner.txt", HostTests.Text((sbyte*)ze + 4));
    }

    [Fact]
    public void UnzipsToMemoryAndToFiles()
    {
        HZIP__* hz = Open(Zip());
        byte* buf = (byte*)Module1.malloc(8192u);
        Assert.Equal(0u, Module1.UnzipItem(hz, 1, buf, 8192u, 3u));
        Assert.Equal(contents[1], HostTests.Bytes(buf, contents[1].Length));
        // A 5-byte buffer cannot hold 13 bytes, so 0x600 means more to come; the next call carries
        // on, and both pieces join into the whole text.
        Assert.Equal(0x600u, Module1.UnzipItem(hz, 0, buf, 5u, 3u));
        Assert.Equal(0u, Module1.UnzipItem(hz, 0, buf + 5, 100u, 3u));
        Assert.Equal(contents[0], HostTests.Bytes(buf, contents[0].Length));
        string dir = Path.Combine(Path.GetTempPath(), "unzip" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string here = Directory.GetCurrentDirectory();
        // The archive is opened while the temp folder is current, so relative output names resolve
        // there even after the directory is changed back.
        Directory.SetCurrentDirectory(dir);
        hz = Open(Zip());
        Directory.SetCurrentDirectory(here);
        // Mode 2 writes to a file name and creates folder/ as needed.
        Assert.Equal(0u, Module1.UnzipItem(hz, 3, HostTests.Ansi(names[3]), 0u, 2u));
        string inner = Path.Combine(dir, "folder", "inner.txt");
        Assert.Equal(contents[3], File.ReadAllBytes(inner));
        // DOS time keeps seconds halved, so the stored 15 comes back as 30, read as UTC.
        Assert.Equal(new DateTime(2024, 5, 6, 10, 20, 30, DateTimeKind.Utc), File.GetLastWriteTimeUtc(inner));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void FileNameAndHandleListTheSame()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, Zip());
        HZIP__* byName = Module1.OpenZipU(HostTests.Ansi(path), 0u, 2u);
        // Opens for generic read with read sharing, existing file only and normal attributes.
        void* h = Module1.CreateFileA(HostTests.Ansi(path), 0x80000000u, 1u, null, 3u, 128u, null);
        HZIP__* byHandle = Module1.OpenZipU(h, 0u, 1u);
        // Listing below still works after this handle is closed.
        Module1.CloseHandle(h);
        Assert.Equal(List(byName), List(byHandle));
        Assert.True(byName != null && Module1.CloseZipU(byName) == 0u && Module1.CloseZipU(byHandle) == 0u);
        Assert.True(Module1.OpenZipU(HostTests.Ansi(path + ".missing"), 0u, 2u) == null);
        // A missing file sets lasterrorU to 0x200.
        Assert.Equal(0x200u, Module1.lasterrorU);
        File.Delete(path);
    }

    [Fact]
    public void SpoiledItemsAreRefused()
    {
        byte[] zip = Zip();
        // The local header is 30 bytes plus the name, so this flips a bit in item 0's first data
        // byte; its CRC check then fails with 0x700, while other items still unzip.
        zip[30 + names[0].Length] ^= 0x20;
        HZIP__* hz = Open(zip);
        byte* buf = (byte*)Module1.malloc(100u);
        Assert.Equal(0x700u, Module1.UnzipItem(hz, 0, buf, 100u, 3u));
        Assert.Equal(0u, Module1.UnzipItem(hz, 3, buf, 100u, 3u));
        // the first item's local header placed past the end of the zip
        zip = Zip();
        // The end record's last six bytes are the directory start and the comment length, so this
        // reads the directory start; 42 bytes into the first central record is its local-header
        // offset, which is overwritten.
        BitConverter.GetBytes(0x7FFF0000).CopyTo(zip, BitConverter.ToInt32(zip, zip.Length - 6) + 42);
        Assert.Equal(0x700u, Module1.GetZipItemA(Open(zip), 0, (ZIPENTRY*)buf));
    }

    [Fact]
    public void NoZipAndNullHandle()
    {
        // Bytes without an end record give a null handle and 0x700.
        Assert.True(Open(Encoding.ASCII.GetBytes("these bytes are no zip at all")) == null);
        Assert.Equal(0x700u, Module1.lasterrorU);
        byte* ze = stackalloc byte[300];
        // A null handle gives 0x10000 from both calls.
        Assert.Equal(0x10000u, Module1.GetZipItemA(null, 0, (ZIPENTRY*)ze));
        Assert.Equal(0x10000u, Module1.CloseZipU(null));
        Assert.False(Module1.IsZipHandleU(null));
    }
}
