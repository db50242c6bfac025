// Stand-in for the zlib 1.1.3 members that the module calls and does not hold.
using System;

internal unsafe partial class Module1
{
    internal static int deflateInit2_(old_z_stream_s* strm, int level, int method, int windowBits, int memLevel, int strategy, sbyte* version, int stream_size) { throw new NotImplementedException("[zlib]"); }
    internal static void _tr_init(old_internal_state* s) { throw new NotImplementedException("[zlib]"); }
    internal static void ayh(old_internal_state* s) { throw new NotImplementedException("[zlib]"); }
    internal static int inflateInit2_(old_z_stream_s* z, int w, sbyte* version, int stream_size) { throw new NotImplementedException("[zlib]"); }
    internal static int inflateReset(old_z_stream_s* z) { throw new NotImplementedException("[zlib]"); }
    internal static void inflate_set_dictionary(int s, old_z_stream_s* z, byte* d, uint n) { throw new NotImplementedException("[zlib]"); }
    internal static int inflateEnd(z_stream_s* z) { throw new NotImplementedException("[zlib]"); }
}
