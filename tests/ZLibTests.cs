/*
 * Drives the module's zlib entry points through a stream struct whose fields are set by offset in
 * the 32-bit layout: next_in at 0, avail_in at 4, next_out at 12, avail_out at 16, total_out at 20
 * and the state at 28. Run points next_in at a fresh native copy of the input and next_out at the
 * given room, then calls deflate or inflate once with the given flush. Output is measured by how
 * far next_out moved. The system zlib library is loaded only to set a deflate dictionary.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class ZLibTests
{
    [DllImport("libz.so.1")]
    static extern int deflateSetDictionary(SystemZStream* strm, byte* dictionary, uint dictLength);

    static readonly sbyte* version = HostTests.Ansi("1.1.3");

    /// <summary>
    /// Joining 300 nulls gives 299 spaces, each replaced by the 35-character phrase, so the text is
    /// 10465 bytes.
    /// </summary>
    static readonly byte[] text = Encoding.ASCII.GetBytes(string.Join(" ", new string[300]).Replace(" ", "the upgrade server keeps its data; "));

    internal static byte* Low(byte[] data)
    {
        byte* p = (byte*)Module1.malloc((uint)data.Length + 1u);
        Marshal.Copy(data, 0, (IntPtr)p, data.Length);
        return p;
    }

    /// <summary>
    /// Zero-filled, so the allocator fields and opaque start null, which zlib takes as the
    /// defaults.
    /// </summary>
    internal static old_z_stream_s* NewStream() => (old_z_stream_s*)Module1.calloc(1u, 56u);

    static int Run(old_z_stream_s* z, byte[] input, byte* output, int room, int flush, bool deflating)
    {
        byte* zs = (byte*)z;
        *(int*)zs = (int)Low(input);
        *(int*)&zs[4] = input.Length;
        *(int*)&zs[12] = (int)output;
        *(int*)&zs[16] = room;
        return deflating ? Module1.deflate(z, flush) : Module1.inflate(z, flush);
    }

    static byte[] Deflate(old_z_stream_s* z, byte[] input)
    {
        byte* output = (byte*)Module1.malloc(65536u);
        // Flush 4 is Z_FINISH and 1 is Z_STREAM_END, so all output must fit in one call.
        Assert.Equal(1, Run(z, input, output, 65536, 4, true));
        return HostTests.Bytes(output, (int)(*(int*)&((byte*)z)[12] - (int)output));
    }

    static int Inflate(old_z_stream_s* z, byte[] input, out byte[] output)
    {
        byte* room = (byte*)Module1.malloc(65536u);
        // Flush 0 is Z_NO_FLUSH; the code is returned because some tests expect errors.
        int ret = Run(z, input, room, 65536, 0, false);
        output = HostTests.Bytes(room, (int)(*(int*)&((byte*)z)[12] - (int)room));
        return ret;
    }

    static old_z_stream_s* Inflating()
    {
        old_z_stream_s* z = NewStream();
        // Init checks the version string and the struct size of 56.
        Assert.Equal(0, Module1.inflateInit_(z, version, 56));
        return z;
    }

    [Fact]
    public void DeflatedDataInflatesBack()
    {
        old_z_stream_s* z = NewStream();
        Assert.Equal(0, Module1.deflateInit_(z, -1, version, 56));
        byte[] packed = Deflate(z, text);
        Assert.Equal(0, Module1.deflateEnd(z));
        Assert.True(packed.Length < text.Length / 10);
        old_z_stream_s* y = Inflating();
        Assert.Equal(1, Inflate(y, packed, out byte[] back));
        Assert.Equal(text, back);
        // total_out equals the input length.
        Assert.Equal((uint)text.Length, *(uint*)&((byte*)y)[20]);
        Assert.Equal(0, Module1.inflateEnd((z_stream_s*)y));
        // A different major version gives -6, Z_VERSION_ERROR, and memLevel 10 is past the 1 to 9
        // range, giving -2.
        Assert.Equal(-6, Module1.inflateInit_(NewStream(), HostTests.Ansi("2.0"), 56));
        Assert.Equal(-2, Module1.deflateInit2_(NewStream(), 6, 8, 15, 10, 0, version, 56));
    }

    [Fact]
    public void SpoiledCheckIsDataError()
    {
        old_z_stream_s* z = NewStream();
        Module1.deflateInit_(z, 9, version, 56);
        byte[] packed = Deflate(z, text);
        // Flipping the last byte spoils the Adler-32 trailer, so inflate returns -3 although all
        // the data came out.
        packed[packed.Length - 1] ^= 1;
        Assert.Equal(-3, Inflate(Inflating(), packed, out byte[] back));
        Assert.Equal(text, back);
    }

    [Fact]
    public void DictionaryIsAskedFor()
    {
        byte[] dictionary = Encoding.ASCII.GetBytes("the upgrade server keeps its data");
        old_z_stream_s* z = NewStream();
        Module1.deflateInit_(z, -1, version, 56);
        // The state pointer sits at 28, and at 5816 inside it is the stream pointer handed to the
        // system deflateSetDictionary.
        byte* st = (byte*)*(int*)&((byte*)z)[28];
        deflateSetDictionary((SystemZStream*)*(int*)&st[5816], Low(dictionary), (uint)dictionary.Length);
        byte[] packed = Deflate(z, text);
        old_z_stream_s* y = Inflating();
        // 2 is Z_NEED_DICT; a wrong dictionary fails the Adler-32 check with -3, and the right one
        // lets inflate finish.
        Assert.Equal(2, Inflate(y, packed, out _));
        Assert.Equal(-3, Module1.inflateSetDictionary(y, Low(Encoding.ASCII.GetBytes("another")), 7u));
        Assert.Equal(0, Module1.inflateSetDictionary(y, Low(dictionary), (uint)dictionary.Length));
        byte* room = (byte*)Module1.malloc(65536u);
        *(int*)&((byte*)y)[12] = (int)room;
        *(int*)&((byte*)y)[16] = 65536;
        Assert.Equal(1, Module1.inflate(y, 0));
        Assert.Equal(text, HostTests.Bytes(room, text.Length));
    }

    [Fact]
    public void SyncSkipsToFullFlushPoint()
    {
        byte[] second = Encoding.ASCII.GetBytes("after the flush point, the rest of the data");
        old_z_stream_s* z = NewStream();
        Module1.deflateInit_(z, -1, version, 56);
        byte* output = (byte*)Module1.malloc(65536u);
        // Flush 3 is Z_FULL_FLUSH, which writes a sync point and drops the history; the second
        // call continues where next_out and avail_out stopped.
        Assert.Equal(0, Run(z, text, output, 65536, 3, true));
        Assert.Equal(1, Run(z, second, (byte*)*(int*)&((byte*)z)[12], *(int*)&((byte*)z)[16], 4, true));
        byte[] packed = HostTests.Bytes(output, (int)(*(int*)&((byte*)z)[12] - (int)output));
        // Byte 2 is the first after the 2-byte zlib header, so inflate fails; inflateSync then
        // skips to the full-flush point, and only the second part comes out.
        packed[2] = 0xFF;
        old_z_stream_s* y = Inflating();
        Assert.Equal(-3, Inflate(y, packed, out _));
        Assert.Equal(0, Module1.inflateSync(y));
        byte* room = (byte*)Module1.malloc(65536u);
        *(int*)&((byte*)y)[12] = (int)room;
        *(int*)&((byte*)y)[16] = 65536;
        Module1.inflate(y, 0);
        Assert.Equal(second, HostTests.Bytes(room, (int)(*(int*)&((byte*)y)[12] - (int)room)));
    }

    [Fact]
    public void ResetGivesTwoStreams()
    {
        byte[] second = Encoding.ASCII.GetBytes("a second input, deflated after the reset");
        old_z_stream_s* z = NewStream();
        Module1.deflateInit_(z, -1, version, 56);
        byte[] first = Deflate(z, text);
        // deflateReset starts a new stream with the same settings, so each output inflates on its
        // own.
        Assert.Equal(0, Module1.deflateReset(z));
        byte[] next = Deflate(z, second);
        Assert.Equal(1, Inflate(Inflating(), first, out byte[] a));
        Assert.Equal(1, Inflate(Inflating(), next, out byte[] b));
        Assert.Equal(text, a);
        Assert.Equal(second, b);
    }
}
