// The zlib compressor's work: compress and extract a folder.
using System;

internal unsafe partial class Module1
{
    internal static void axl(CZLibArchive* b) { throw new NotImplementedException("[czlib]"); }
    internal static void axn(CZLibArchive* b) { throw new NotImplementedException("[czlib]"); }
}
