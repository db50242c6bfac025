/*
 * Drives the native zlib folder archiver through its compress and extract threads and checks the
 * resulting trees, progress counters and result codes. Run sets the input and output paths, raises
 * the int at offset 32 of the archive, starts the chosen thread, then polls every 10 ms for up to
 * about ten seconds until that int drops back to 0. It then returns the int at offset 76 as the
 * run's result code. Each test builds its files under a fresh temp folder and deletes that folder
 * at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public unsafe class CZLibTests
{
    // runs one thread procedure through its start and waits until the stream at 4 has ended
    static int Run(CZLibArchive* archive, string input, string output, bool extract)
    {
        // Both paths are handed over as ANSI strings allocated by HostTests.Ansi.
        Module1.SetInputPath(archive, HostTests.Ansi(input));
        Module1.SetOutputPath(archive, HostTests.Ansi(output));
        *(int*)&((byte*)archive)[32] = 1;
        if (extract)
        {
            Module1.StartExtract(archive);
        }
        else
        {
            Module1.StartCompress(archive);
        }
        for (int i = 0; i < 1000 && *(int*)&((byte*)archive)[32] != 0; i++)
        {
            Thread.Sleep(10);
        }
        // A run still going after the 1000 polls fails here, before a result the thread may still
        // change is read.
        Assert.Equal(0, *(int*)&((byte*)archive)[32]);
        return *(int*)&((byte*)archive)[76];
    }

    /// <summary>
    /// A GUID without hyphens makes each folder name unique, so tests never share files.
    /// </summary>
    static string NewFolder() => Path.Combine(Path.GetTempPath(), "czlib" + Guid.NewGuid().ToString("N"));

    static CZLibArchive* NewArchive() => Module1.ConstructZLibArchive((CZLibArchive*)Module1.@new(9052u));

    [Fact]
    public void CompressedFolderExtractsToTheSameTree()
    {
        string root = NewFolder();
        string input = Path.Combine(root, "in");
        Directory.CreateDirectory(Path.Combine(input, "sub"));
        var random = new Random(3);
        // Random bytes from seed 3 barely compress, the repeated text compresses well, the empty
        // file covers zero length, and the subfolder checks that nesting is kept.
        byte[] big = new byte[20000];
        random.NextBytes(big);
        File.WriteAllBytes(Path.Combine(input, "big.bin"), big);
        File.WriteAllText(Path.Combine(input, "sub", "notes.txt"), string.Concat(Enumerable.Repeat("compressed notes ", 500)));
        File.WriteAllBytes(Path.Combine(input, "empty.dat"), new byte[0]);
        CZLibArchive* archive = NewArchive();
        Assert.Equal(0, Run(archive, input, Path.Combine(root, "packed"), false));
        // 0x78 is the usual first byte of a zlib stream header, so each file is written as its own
        // zlib stream.
        Assert.Equal(0x78, File.ReadAllBytes(Path.Combine(root, "packed", "sub", "notes.txt"))[0]);
        // 500 repeats of the 17-character phrase are 8500 bytes, so under 1000 shows real
        // compression.
        Assert.True(new FileInfo(Path.Combine(root, "packed", "sub", "notes.txt")).Length < 1000);
        // The same archive object is reused, and the packed folder becomes the input.
        Assert.Equal(0, Run(archive, Path.Combine(root, "packed"), Path.Combine(root, "out"), true));
        foreach (string name in new[] { "big.bin", Path.Combine("sub", "notes.txt"), "empty.dat" })
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(input, name)), File.ReadAllBytes(Path.Combine(root, "out", name)));
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void ProgressIsWholeAtFileEnd()
    {
        string root = NewFolder();
        Directory.CreateDirectory(Path.Combine(root, "in"));
        File.WriteAllBytes(Path.Combine(root, "in", "data.bin"), new byte[50000]);
        CZLibArchive* archive = NewArchive();
        Run(archive, Path.Combine(root, "in"), Path.Combine(root, "out"), false);
        // The int at 72 counts bytes processed, here all 50000 of the file.
        Assert.Equal(50000, *(int*)&((byte*)archive)[72]);
        // The percent is read through the archive's CZLib view and is 100 once the file has been
        // read.
        Assert.Equal(100, Module1.GetProgressPercent((CZLib*)archive));
        // A zero-length file covers the zero-total case: the count stays 0, yet the percent is
        // still 100.
        File.WriteAllBytes(Path.Combine(root, "in", "data.bin"), new byte[0]);
        Run(archive, Path.Combine(root, "in"), Path.Combine(root, "out"), false);
        Assert.Equal(0, *(int*)&((byte*)archive)[72]);
        Assert.Equal(100, Module1.GetProgressPercent((CZLib*)archive));
        Directory.Delete(root, true);
    }

    [Fact]
    public void ErrorsEndTheRun()
    {
        string root = NewFolder();
        // A missing input folder gives -1, and nothing is created, not even the root.
        Assert.Equal(-1, Run(NewArchive(), Path.Combine(root, "missing"), Path.Combine(root, "out"), false));
        Assert.False(Directory.Exists(root));
        // two files that are no zlib streams: the first one ends the run, the other's earlier output stays
        string[] names = { "a.bin", "b.bin" };
        Directory.CreateDirectory(Path.Combine(root, "in"));
        Directory.CreateDirectory(Path.Combine(root, "out"));
        foreach (string name in names)
        {
            File.WriteAllText(Path.Combine(root, "in", name), "no zlib stream");
            File.WriteAllText(Path.Combine(root, "out", name), "kept");
        }
        // -3 matches zlib's data-error code for input that is not a valid stream.
        Assert.Equal(-3, Run(NewArchive(), Path.Combine(root, "in"), Path.Combine(root, "out"), true));
        // Assert.Single holds whichever of the two names the run happens to reach first.
        Assert.Single(names, name => File.ReadAllText(Path.Combine(root, "out", name)) == "kept");
        Directory.Delete(root, true);
    }
}
