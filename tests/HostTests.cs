/*
 * Exercises small native helpers directly through Module1: version packing and ordering,
 * upgrade-file consistency checks, additive checksums, hardware-key matching, socket send and
 * receive, C string and file helpers, and std::string storage in loggers and exception objects.
 * Ansi, Text and Bytes move data between managed strings or arrays and raw native memory, and the
 * other test classes reuse them. The assembly attribute turns off parallel test runs because tests
 * share process-wide state, such as the current directory and module globals.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class HostTests
{
    /// <summary>
    /// Allocates unmanaged memory holding a null-terminated ANSI copy; the caller keeps the
    /// pointer.
    /// </summary>
    internal static sbyte* Ansi(string s) => (sbyte*)Marshal.StringToHGlobalAnsi(s);

    /// <summary>
    /// Reads a null-terminated ANSI string back from native memory.
    /// </summary>
    internal static string Text(sbyte* p) => Marshal.PtrToStringAnsi((IntPtr)p);

    /// <summary>
    /// Copies n bytes of native memory into a new managed array.
    /// </summary>
    internal static byte[] Bytes(void* p, int n)
    {
        var bytes = new byte[n];
        Marshal.Copy((IntPtr)p, bytes, 0, n);
        return bytes;
    }

    [Fact]
    public void VersionRules()
    {
        CVersion a, b;
        // SetVersion fills in major and minor only; the packed form keeps major, minor and build
        // in the top three bytes, so 2.5 packs to 0x02050000 and 0x01020300 unpacks to 1.2.3.
        Module1.SetVersion(&a, 2u, 5u);
        Module1.SetFromPacked(&b, 0x01020300u);
        Assert.Equal(0x02050000u, Module1.PackVersion(&a));
        Assert.Equal(new uint[] { 1, 2, 3 }, new[] { Module1.GetMajor(&b), Module1.GetMinor(&b), Module1.GetBuild(&b) });
        // Comparing 2.5 with 1.2.3 is decided by the major number, so a ranks above b.
        Assert.Equal(1, Module1.CompareVersions(&a, &b));
        Assert.Equal(-1, Module1.CompareVersions(&b, &a));
        Assert.Equal(0, Module1.CompareVersions(&a, &a));
        Assert.False(Module1.IsEmptyVersion(&a));
        // ResetVersion returns its argument, which is then empty.
        Assert.True(Module1.IsEmptyVersion(Module1.ResetVersion(&a)));
        // Three 40-byte items, each with a version stored at offset 28.
        byte* items = stackalloc byte[3 * 40];
        uint[] packed = { 0x01000000u, 0x03010000u, 0x02000000u };
        var order = new[] { 0, 1, 2 };
        for (int i = 0; i < 3; i++)
        {
            Module1.SetFromPacked((CVersion*)(items + i * 40 + 28), packed[i]);
        }
        // The left argument is passed as the item start and the right one as its version field at
        // 28; descending order puts 3.1 (index 1) first, then 2 (index 2), then 1 (index 0).
        Array.Sort(order, (x, y) => Module1.CompareVersionsDescending(items + x * 40, items + y * 40 + 28));
        Assert.Equal(new[] { 1, 2, 0 }, order);
    }

    [Fact]
    public void UpgradeFileConsistency()
    {
        // A 180-byte upgrade file: header fields before 164, then 16 payload bytes, with the
        // payload length at 156 and the payload checksum at 160.
        byte* file = stackalloc byte[180];
        for (int i = 0; i < 16; i++)
        {
            file[164 + i] = (byte)(i * 37);
        }
        *(int*)&file[4] = 1409134112;
        file[16] = 1;
        file[17] = 3;
        *(int*)&file[20] = 3001;
        *(int*)&file[24] = 2;
        *(int*)&file[156] = 16;
        *(uint*)&file[160] = Module1.ComputeChecksum(file + 164, 16u);
        byte* details = stackalloc byte[6];
        // Each of the six detail bytes is a pass flag, all 1 for this consistent file.
        Module1.CheckUpgradeFileConsistency((IF2UpgHdr*)file, 180u, (CUpgradeFileManager.ConsistencyDetails*)details);
        Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1 }, Bytes(details, 6));
        // Claiming one byte more than the buffer holds clears flag 2, while flag 3 still passes.
        Module1.CheckUpgradeFileConsistency((IF2UpgHdr*)file, 181u, (CUpgradeFileManager.ConsistencyDetails*)details);
        Assert.Equal(new byte[] { 0, 1 }, new[] { details[2], details[3] });
        // Changing the field at 4, one payload byte and the field at 20 together leaves only flags
        // 1, 2 and 5 set.
        file[4]++;
        file[170]++;
        *(int*)&file[20] = 3003;
        Module1.CheckUpgradeFileConsistency((IF2UpgHdr*)file, 180u, (CUpgradeFileManager.ConsistencyDetails*)details);
        Assert.Equal(new byte[] { 0, 1, 1, 0, 0, 1 }, Bytes(details, 6));
        *(int*)&file[156] = 0x7FFFFF00;
        Module1.CheckUpgradeFileConsistency((IF2UpgHdr*)file, 180u, (CUpgradeFileManager.ConsistencyDetails*)details);
        Assert.Equal(new byte[] { 0, 0 }, new[] { details[2], details[3] });
    }

    [Fact]
    public void ChecksumsSumToZero()
    {
        uint* words = stackalloc uint[5] { 7u, 0xFFFFFFF0u, 12345u, 99u, 0x80000000u };
        uint chk;
        // With 12 bytes the checksum covers three words and is chosen so that their wrapping
        // 32-bit sum plus the checksum is 0.
        Module1.StoreChecksum(words, 12u, &chk);
        Assert.Equal(0u, words[0] + words[1] + words[2] + chk);
        // With 20 bytes all five words are covered; the first argument is null here.
        Module1.StoreNegatedChecksum(null, words, 20u, &chk);
        Assert.Equal(0u, words[0] + words[1] + words[2] + words[3] + words[4] + chk);
        Assert.Equal(0u, Module1.ComputeChecksum(words, 6u));
    }

    [Fact]
    public void HardwareKey()
    {
        // Equal keys match, and a key with a zero upper half matches when its lower half agrees; a
        // difference in the upper half fails.
        Assert.Equal(1u, Module1.CompareHardwareKey(0x11223344u, 0x11223344u));
        Assert.Equal(1u, Module1.CompareHardwareKey(0x00003344u, 0x11223344u));
        Assert.Equal(0u, Module1.CompareHardwareKey(0x11203344u, 0x11223344u));
        Assert.Equal(0u, Module1.CompareHardwareKey(0u, 0x11223344u));
    }

    [Fact]
    public void SocketTransfer()
    {
        // A loopback pair on a free port; the client is made non-blocking, so SendAll has to carry
        // on through would-block results once 4,000,000 bytes fill the socket buffers.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        Socket server = listener.AcceptSocket();
        client.Blocking = false;
        byte[] sent = new byte[4000000];
        new Random(5).NextBytes(sent);
        byte[] got = new byte[sent.Length];
        fixed (byte* s = sent, r = got)
        {
            byte* from = s, to = r;
            bool sentAll = false;
            // The sender runs on its own thread because neither side can finish alone once the
            // buffers are full; shutting down its send side afterwards lets the receiver see end
            // of stream.
            var sender = new System.Threading.Thread(() =>
            {
                // The socket handles are passed as 32-bit values.
                sentAll = Module1.SendAll((uint)client.Handle, (sbyte*)from, sent.Length);
                client.Shutdown(SocketShutdown.Send);
            });
            sender.Start();
            // The short delay lets the sender fill the buffers before receiving starts.
            System.Threading.Thread.Sleep(100);
            Assert.True(Module1.ReceiveAll((uint)server.Handle, (sbyte*)to, got.Length));
            sender.Join();
            Assert.True(sentAll);
            Assert.Equal(sent, got);
            client.Close();
            // Once the peer has closed, asking for even one byte fails.
            Assert.False(Module1.ReceiveAll((uint)server.Handle, (sbyte*)to, 1));
        }
        server.Close();
        listener.Stop();
    }

    [Fact]
    public void StringAndFileHelpers()
    {
        sbyte* text = Ansi("alpha/beta");
        // strchr returns a pointer into the text at the first '/'.
        Assert.Equal("/beta", Text(Module1.strchr(text, '/')));
        Assert.Equal("beta", Text(Module1.FindSubstring(text, Ansi("be"))));
        sbyte* copy = stackalloc sbyte[8];
        // Three characters are copied without a terminator, so the test adds one.
        Module1._tcsncpy(copy, text, 3u);
        copy[3] = 0;
        Assert.Equal("alp", Text(copy));
        int zero = 0;
        // Time 0 comes back as C tm fields: seconds, minutes and hours 0, day of month 1, month 0
        // and year 70 counted from 1900.
        int* parts = (int*)Module1.ToGmtTime(&zero);
        Assert.Equal(new[] { 0, 0, 0, 1, 0, 70 }, new[] { parts[0], parts[1], parts[2], parts[3], parts[4], parts[5] });
        string dir = Path.Combine(Path.GetTempPath(), "host" + Guid.NewGuid().ToString("N"));
        // Creating returns 1 the first time and 0 when the folder already exists.
        Assert.Equal(1, Module1.CreateDirectory(Ansi(dir), null));
        Assert.Equal(0, Module1.CreateDirectory(Ansi(dir), null));
        sbyte* name = stackalloc sbyte[300];
        // The file is created, and its name starts with the folder and the first three characters
        // of the prefix.
        Assert.NotEqual(0u, Module1.GetTempFileName(Ansi(dir), Ansi("upgrade"), 0u, name));
        Assert.True(File.Exists(Text(name)));
        Assert.StartsWith(Path.Combine(dir, "upg"), Text(name));
        // A folder that does not exist gives 0.
        Assert.Equal(0u, Module1.GetTempFileName(Ansi(Path.Combine(dir, "missing")), Ansi("x"), 0u, name));
        string here = Directory.GetCurrentDirectory();
        Assert.Equal(1, Module1.SetCurrentDirectory(Ansi(dir)));
        Assert.Equal(dir, Directory.GetCurrentDirectory());
        // Restores the old working directory so later tests see it unchanged.
        Module1.SetCurrentDirectory(Ansi(here));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void NamesInStdString()
    {
        // A 28-byte CLogger whose name string sits at its start, so the logger pointer can be read
        // as that string.
        byte* logger = stackalloc byte[28];
        // A short name and a long one are both stored and read back whole.
        Module1.ConstructLogger((CLogger*)logger, Ansi("Short"));
        Assert.Equal("Short", Text(Module1.StringCStr((std.basic_string*)logger)));
        Module1.DestroyLogger((CLogger*)logger);
        Module1.ConstructLogger((CLogger*)logger, Ansi("CSetupServer::OnUpgradeRequest"));
        Assert.Equal("CSetupServer::OnUpgradeRequest", Text(Module1.StringCStr((std.basic_string*)logger)));
        Module1.DestroyLogger((CLogger*)logger);
        byte* error = stackalloc byte[40];
        // The message string is built at offset 12 of the error object, and both what functions
        // return it.
        Module1.StringConstruct((std.basic_string*)(error + 12), Ansi("a logic error that is longer"));
        Assert.Equal("a logic error that is longer", Text(Module1.LogicErrorWhat((std.logic_error*)error)));
        Assert.Equal("a logic error that is longer", Text(Module1.RuntimeErrorWhat((std.runtime_error*)error)));
        Module1.StringDestroy((std.basic_string*)(error + 12));
    }
}
