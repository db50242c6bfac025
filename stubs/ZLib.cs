// Stand-in for the zlib 1.1.3 members that the module calls and does not hold. The 1.1.3 states stay what
// the module's own zlib functions read; the coding itself is handed on to the system zlib (libz.so.1),
// whose stream lies beside them: in the inflate state's `blocks` (20), in the deflate state's slot at 5816.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

// The system zlib's z_stream, in its 64-bit layout.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SystemZStream
{
    internal byte* next_in;
    internal uint avail_in;
    internal ulong total_in;
    internal byte* next_out;
    internal uint avail_out;
    internal ulong total_out;
    internal sbyte* msg;
    internal void* state;
    internal void* zalloc;
    internal void* zfree;
    internal void* opaque;
    internal int data_type;
    internal ulong adler;
    internal ulong reserved;
}

internal static unsafe class SystemZLib
{
    [DllImport("libz.so.1")]
    internal static extern sbyte* zlibVersion();

    [DllImport("libz.so.1")]
    internal static extern int inflateInit2_(SystemZStream* strm, int windowBits, sbyte* version, int stream_size);

    [DllImport("libz.so.1")]
    internal static extern int inflate(SystemZStream* strm, int flush);

    [DllImport("libz.so.1")]
    internal static extern int inflateReset(SystemZStream* strm);

    [DllImport("libz.so.1")]
    internal static extern int inflateEnd(SystemZStream* strm);

    [DllImport("libz.so.1")]
    internal static extern int inflateSetDictionary(SystemZStream* strm, byte* dictionary, uint dictLength);

    [DllImport("libz.so.1")]
    internal static extern int deflateInit2_(SystemZStream* strm, int level, int method, int windowBits, int memLevel, int strategy, sbyte* version, int stream_size);

    [DllImport("libz.so.1")]
    internal static extern int deflate(SystemZStream* strm, int flush);

    [DllImport("libz.so.1")]
    internal static extern int deflateReset(SystemZStream* strm);

    [DllImport("libz.so.1")]
    internal static extern int deflateEnd(SystemZStream* strm);

    [DllImport("libz.so.1")]
    internal static extern ulong crc32(ulong crc, byte* buf, uint len);
}

internal unsafe partial class Module1
{
    // good_length, max_lazy, nice_length, max_chain of each level, as zlib 1.1.3 has them
    internal static readonly ushort[] configuration_table =
    {
        0, 0, 0, 0, 4, 4, 8, 4, 4, 5, 16, 8, 4, 6, 32, 32, 4, 4, 16, 16,
        8, 16, 32, 32, 8, 16, 128, 128, 8, 32, 128, 256, 32, 128, 258, 1024, 32, 258, 258, 4096
    };

    internal static readonly Dictionary<string, int> streamMessages = new Dictionary<string, int>();

    internal static uint crc32(uint crc, byte* buf, uint len)
    {
        return (uint)SystemZLib.crc32(crc, buf, len);
    }

    internal static int MethodToken(string name)
    {
        return typeof(Module1).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).MetadataToken;
    }

    internal static void* ZALLOC(old_z_stream_s* z, uint items, uint size)
    {
        var alloc = (delegate*<void*, uint, uint, void*>)ResolveFunctionPointer((delegate*<void*>)(void*)*(int*)&((byte*)z)[32]);
        return alloc((void*)*(int*)&((byte*)z)[40], items, size);
    }

    internal static void ZFREE(old_z_stream_s* z, void* p)
    {
        var release = (delegate*<void*, void*, void>)ResolveFunctionPointer((delegate*<void*>)(void*)*(int*)&((byte*)z)[36]);
        release((void*)*(int*)&((byte*)z)[40], p);
    }

    // msg: a copy below 2 GiB, one for each text, or 0
    internal static void SetStreamMessage(old_z_stream_s* z, string text)
    {
        int copy = 0;
        if (text != null)
        {
            lock (streamMessages)
            {
                if (!streamMessages.TryGetValue(text, out copy))
                {
                    byte* p = (byte*)malloc((uint)text.Length + 1u);
                    for (int i = 0; i < text.Length; i++)
                    {
                        p[i] = (byte)text[i];
                    }
                    p[text.Length] = 0;
                    copy = (int)p;
                    streamMessages[text] = copy;
                }
            }
        }
        *(int*)&((byte*)z)[24] = copy;
    }

    // Leaves the 1.1.3 checks of version, size and allocators, common to inflate and deflate; 0 when they pass.
    internal static int CheckStreamInit(old_z_stream_s* z, sbyte* version, int stream_size)
    {
        if (version == null || *version != (sbyte)'1' || stream_size != 56)
        {
            return -6;
        }
        if (z == null)
        {
            return -2;
        }
        SetStreamMessage(z, null);
        if (*(int*)&((byte*)z)[32] == 0)
        {
            *(int*)&((byte*)z)[32] = MethodToken(nameof(zcalloc));
            *(int*)&((byte*)z)[40] = 0;
        }
        if (*(int*)&((byte*)z)[36] == 0)
        {
            *(int*)&((byte*)z)[36] = MethodToken(nameof(zcfree));
        }
        return 0;
    }

    // Runs the system stream on the 32-bit stream's buffers and carries next/avail/total back.
    internal static int CallSystemStream(old_z_stream_s* z, SystemZStream* s, int flush, bool deflating)
    {
        byte* zs = (byte*)z;
        s->next_in = (byte*)*(int*)zs;
        s->avail_in = (uint)*(int*)&zs[4];
        s->next_out = (byte*)*(int*)&zs[12];
        s->avail_out = (uint)*(int*)&zs[16];
        int ret = deflating ? SystemZLib.deflate(s, flush) : SystemZLib.inflate(s, flush);
        int consumed = *(int*)&zs[4] - (int)s->avail_in;
        int produced = *(int*)&zs[16] - (int)s->avail_out;
        *(int*)zs += consumed;
        *(int*)&zs[4] -= consumed;
        *(int*)&zs[8] += consumed;
        *(int*)&zs[12] += produced;
        *(int*)&zs[16] -= produced;
        *(int*)&zs[20] += produced;
        if (s->msg != null)
        {
            SetStreamMessage(z, new string(s->msg));
        }
        return ret;
    }

    internal static int inflateInit2_(old_z_stream_s* z, int w, sbyte* version, int stream_size)
    {
        int ret = CheckStreamInit(z, version, stream_size);
        if (ret != 0)
        {
            return ret;
        }
        byte* st = (byte*)ZALLOC(z, 1u, 24u);
        if (st == null)
        {
            return -4;
        }
        *(int*)&((byte*)z)[28] = (int)st;
        *(int*)&st[20] = 0;
        *(int*)&st[12] = 0;
        if (w < 0)
        {
            w = -w;
            *(int*)&st[12] = 1;
        }
        if (w < 8 || w > 15)
        {
            inflateEnd((z_stream_s*)z);
            return -2;
        }
        *(int*)&st[16] = w;
        var s = (SystemZStream*)ZALLOC(z, 1u, (uint)sizeof(SystemZStream));
        if (s == null || SystemZLib.inflateInit2_(s, -w, SystemZLib.zlibVersion(), sizeof(SystemZStream)) != 0)
        {
            ZFREE(z, s);
            inflateEnd((z_stream_s*)z);
            return -4;
        }
        *(int*)&st[20] = (int)s;
        inflateReset(z);
        return 0;
    }

    internal static int inflateReset(old_z_stream_s* z)
    {
        byte* zs = (byte*)z;
        if (z == null || *(int*)&zs[28] == 0)
        {
            return -2;
        }
        byte* st = (byte*)*(int*)&zs[28];
        *(int*)&zs[8] = 0;
        *(int*)&zs[20] = 0;
        SetStreamMessage(z, null);
        *(int*)st = *(int*)&st[12] != 0 ? 7 : 0;
        if (*(int*)&st[12] == 0)
        {
            *(int*)&zs[48] = 1;
        }
        SystemZLib.inflateReset((SystemZStream*)*(int*)&st[20]);
        return 0;
    }

    internal static int inflateEnd(z_stream_s* z)
    {
        byte* zs = (byte*)z;
        if (z == null || *(int*)&zs[28] == 0 || *(int*)&zs[36] == 0)
        {
            return -2;
        }
        byte* st = (byte*)*(int*)&zs[28];
        var s = (SystemZStream*)*(int*)&st[20];
        if (s != null)
        {
            SystemZLib.inflateEnd(s);
            ZFREE((old_z_stream_s*)z, s);
        }
        ZFREE((old_z_stream_s*)z, st);
        *(int*)&zs[28] = 0;
        return 0;
    }

    internal static void inflate_set_dictionary(int s, old_z_stream_s* z, byte* d, uint n)
    {
        SystemZLib.inflateSetDictionary((SystemZStream*)s, d, n);
    }

    internal static int NextByte(old_z_stream_s* z)
    {
        byte* zs = (byte*)z;
        int b = *(byte*)*(int*)zs;
        *(int*)zs += 1;
        *(int*)&zs[4] -= 1;
        *(int*)&zs[8] += 1;
        return b;
    }

    internal static void BadStream(old_z_stream_s* z, string text, int marker)
    {
        byte* st = (byte*)*(int*)&((byte*)z)[28];
        *(int*)st = 13;
        *(int*)&st[4] = marker;
        SetStreamMessage(z, text);
    }

    // Modes: METHOD 0, FLAG 1, DICT4 2 ... DICT1 5, DICT0 6, BLOCKS 7, CHECK4 8 ... CHECK1 11, DONE 12, BAD 13.
    internal static int inflate(old_z_stream_s* z, int f)
    {
        byte* zs = (byte*)z;
        if (z == null || *(int*)&zs[28] == 0 || *(int*)zs == 0)
        {
            return -2;
        }
        byte* st = (byte*)*(int*)&zs[28];
        f = f == 4 ? -5 : 0;
        int r = -5;
        while (true)
        {
            int mode = *(int*)st;
            switch (mode)
            {
                case 0:
                case 1:
                {
                    if (*(int*)&zs[4] == 0)
                    {
                        return r;
                    }
                    r = f;
                    int b = NextByte(z);
                    if (mode == 0)
                    {
                        *(int*)&st[4] = b;
                        if ((b & 15) != 8)
                        {
                            BadStream(z, "unknown compression method", 5);
                        }
                        else if ((b >> 4) + 8 > *(int*)&st[16])
                        {
                            BadStream(z, "invalid window size", 5);
                        }
                        else
                        {
                            *(int*)st = 1;
                        }
                    }
                    else if (((*(int*)&st[4] << 8) + b) % 31 != 0)
                    {
                        BadStream(z, "incorrect header check", 5);
                    }
                    else
                    {
                        *(int*)st = (b & 32) != 0 ? 2 : 7;
                    }
                    break;
                }
                case 2:
                case 3:
                case 4:
                case 5:
                case 8:
                case 9:
                case 10:
                case 11:
                {
                    if (*(int*)&zs[4] == 0)
                    {
                        return r;
                    }
                    r = f;
                    uint need = mode == 2 || mode == 8 ? 0u : (uint)*(int*)&st[8] << 8;
                    *(int*)&st[8] = (int)(need | (uint)NextByte(z));
                    *(int*)st = mode + 1;
                    if (mode == 5)
                    {
                        *(int*)&zs[48] = *(int*)&st[8];
                        return 2;
                    }
                    if (mode == 11 && *(int*)&st[4] != *(int*)&st[8])
                    {
                        BadStream(z, "incorrect data check", 5);
                    }
                    break;
                }
                case 6:
                {
                    BadStream(z, "need dictionary", 0);
                    return -2;
                }
                case 7:
                {
                    byte* outStart = (byte*)*(int*)&zs[12];
                    int ret = CallSystemStream(z, (SystemZStream*)*(int*)&st[20], 2, false);
                    if (*(int*)&st[12] == 0 && (byte*)*(int*)&zs[12] != outStart)
                    {
                        *(int*)&zs[48] = (int)adler32((uint)*(int*)&zs[48], outStart, (uint)((byte*)*(int*)&zs[12] - outStart));
                    }
                    if (ret == 1)
                    {
                        r = f;
                        *(int*)&st[4] = *(int*)&zs[48];
                        *(int*)st = *(int*)&st[12] != 0 ? 12 : 8;
                        break;
                    }
                    if (ret == 0)
                    {
                        return f;
                    }
                    if (ret == -5)
                    {
                        return r;
                    }
                    *(int*)st = 13;
                    *(int*)&st[4] = 0;
                    break;
                }
                case 12:
                {
                    return 1;
                }
                case 13:
                {
                    return -3;
                }
                default:
                {
                    return -2;
                }
            }
        }
    }

    internal static int deflateInit2_(old_z_stream_s* strm, int level, int method, int windowBits, int memLevel, int strategy, sbyte* version, int stream_size)
    {
        int ret = CheckStreamInit(strm, version, stream_size);
        if (ret != 0)
        {
            return ret;
        }
        int noheader = 0;
        if (level == -1)
        {
            level = 6;
        }
        if (windowBits < 0)
        {
            noheader = 1;
            windowBits = -windowBits;
        }
        if (memLevel < 1 || memLevel > 9 || method != 8 || windowBits < 8 || windowBits > 15 || level < 0 || level > 9 || strategy < 0 || strategy > 2)
        {
            return -2;
        }
        byte* st = (byte*)ZALLOC(strm, 1u, 5820u);
        if (st == null)
        {
            return -4;
        }
        *(int*)&((byte*)strm)[28] = (int)st;
        *(int*)st = (int)strm;
        *(int*)&st[20] = noheader;
        *(int*)&st[36] = windowBits;
        *(int*)&st[32] = 1 << windowBits;
        *(int*)&st[40] = (1 << windowBits) - 1;
        *(int*)&st[68] = memLevel + 7;
        *(int*)&st[64] = 1 << (memLevel + 7);
        *(int*)&st[72] = (1 << (memLevel + 7)) - 1;
        *(int*)&st[76] = (memLevel + 7 + 2) / 3;
        *(int*)&st[44] = (int)ZALLOC(strm, (uint)(1 << windowBits), 2u);
        *(int*)&st[52] = (int)ZALLOC(strm, (uint)(1 << windowBits), 2u);
        *(int*)&st[56] = (int)ZALLOC(strm, (uint)(1 << (memLevel + 7)), 2u);
        *(int*)&st[5776] = 1 << (memLevel + 6);
        *(int*)&st[8] = (int)ZALLOC(strm, (uint)(1 << (memLevel + 6)), 4u);
        *(int*)&st[5784] = *(int*)&st[8] + (1 << (memLevel + 6));
        *(int*)&st[5772] = *(int*)&st[8] + 3 * (1 << (memLevel + 6));
        *(int*)&st[120] = level;
        *(int*)&st[124] = strategy;
        st[25] = (byte)method;
        *(int*)&st[4] = 42;
        var s = (SystemZStream*)ZALLOC(strm, 1u, (uint)sizeof(SystemZStream));
        if (s != null && SystemZLib.deflateInit2_(s, level, method, noheader != 0 ? -windowBits : windowBits, memLevel, strategy, SystemZLib.zlibVersion(), sizeof(SystemZStream)) != 0)
        {
            ZFREE(strm, s);
            s = null;
        }
        *(int*)&st[5816] = (int)s;
        if (s == null || *(int*)&st[44] == 0 || *(int*)&st[52] == 0 || *(int*)&st[56] == 0 || *(int*)&st[8] == 0)
        {
            SetStreamMessage(strm, "insufficient memory");
            deflateEnd(strm);
            return -4;
        }
        return deflateReset(strm);
    }

    internal static void _tr_init(old_internal_state* s)
    {
        byte* st = (byte*)s;
        *(int*)&st[5796] = 0;
        *(int*)&st[2828] = (int)(st + 136);
        *(int*)&st[2840] = (int)(st + 2428);
        *(int*)&st[2852] = (int)(st + 2672);
        *(short*)&st[5808] = 0;
        *(int*)&st[5812] = 0;
        *(int*)&st[5804] = 8;
        InitBlockTrees(s);
    }

    internal static void lm_init(old_internal_state* s)
    {
        byte* st = (byte*)s;
        *(int*)&st[48] = 2 * *(int*)&st[32];
        ushort* head = (ushort*)*(int*)&st[56];
        for (int i = 0; i < *(int*)&st[64]; i++)
        {
            head[i] = 0;
        }
        int level = *(int*)&st[120];
        *(int*)&st[116] = configuration_table[level * 4 + 1];
        *(int*)&st[128] = configuration_table[level * 4];
        *(int*)&st[132] = configuration_table[level * 4 + 2];
        *(int*)&st[112] = configuration_table[level * 4 + 3];
        *(int*)&st[96] = 0;
        *(int*)&st[80] = 0;
        *(int*)&st[104] = 0;
        *(int*)&st[84] = 2;
        *(int*)&st[108] = 2;
        *(int*)&st[92] = 0;
        *(int*)&st[60] = 0;
        SystemZLib.deflateReset((SystemZStream*)*(int*)&st[5816]);
    }

    internal static int deflate(old_z_stream_s* strm, int flush)
    {
        byte* zs = (byte*)strm;
        if (strm == null || *(int*)&zs[28] == 0 || flush > 4 || flush < 0)
        {
            return -2;
        }
        byte* st = (byte*)*(int*)&zs[28];
        if (*(int*)&zs[12] == 0 || (*(int*)zs == 0 && *(int*)&zs[4] != 0) || (*(int*)&st[4] == 666 && flush != 4))
        {
            SetStreamMessage(strm, "stream error");
            return -2;
        }
        if (*(int*)&zs[16] == 0)
        {
            SetStreamMessage(strm, "buffer error");
            return -5;
        }
        // zlib 1.1.3 also returns -5 with "buffer error" in two more cases: when avail_in is 0,
        // flush is not 4 and flush is no higher than the last one, and when input arrives after
        // the stream has finished. This stub makes neither check, though it still stores each
        // flush at offset 28.
        var s = (SystemZStream*)*(int*)&st[5816];
        // zlib 1.1.3 sets the status to 666 as soon as a call with flush 4 starts finishing, even
        // when that call returns 0 and more output is still due. Here the status becomes 666 only
        // once the system stream returns 1. Until then, a later call without flush 4 is still
        // accepted, and deflateEnd returns -3 where 1.1.3 would return 0.
        int ret = CallSystemStream(strm, s, flush, true);
        *(int*)&zs[48] = (int)s->adler;
        *(int*)&st[4] = ret == 1 ? 666 : 113;
        *(int*)&st[28] = flush;
        return ret;
    }

    internal static int deflateEnd(old_z_stream_s* strm)
    {
        byte* zs = (byte*)strm;
        if (strm == null || *(int*)&zs[28] == 0)
        {
            return -2;
        }
        byte* st = (byte*)*(int*)&zs[28];
        int status = *(int*)&st[4];
        if (status != 42 && status != 113 && status != 666)
        {
            return -2;
        }
        int[] buffers = { 8, 56, 52, 44 };
        foreach (int at in buffers)
        {
            if (*(int*)&st[at] != 0)
            {
                ZFREE(strm, (void*)*(int*)&st[at]);
            }
        }
        var s = (SystemZStream*)*(int*)&st[5816];
        if (s != null)
        {
            SystemZLib.deflateEnd(s);
            ZFREE(strm, s);
        }
        ZFREE(strm, st);
        *(int*)&zs[28] = 0;
        return status == 113 ? -3 : 0;
    }
}
