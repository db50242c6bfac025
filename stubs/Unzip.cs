// Stand-in for the zip reader's members that the module calls and does not hold.
using System;

internal unsafe partial class Module1
{
    internal static uint lasterrorU;
    internal static uint lufread(void* ptr, uint size, uint n, LUFILE* stream) { throw new NotImplementedException("[zip]"); }
    internal static int unzlocal_GetCurrentFileInfoInternal(unz_s* file, unz_file_info_s* pfile_info, unz_file_info_internal_s* pfile_info_internal, sbyte* szFileName, uint fileNameBufferSize, void* extraField, uint extraFieldBufferSize, sbyte* szComment, uint commentBufferSize) { throw new NotImplementedException("[zip]"); }
    internal static uint azf(TUnzip* b, void* z, uint len, uint flags) { throw new NotImplementedException("[zip]"); }
    internal static uint azg(TUnzip* b, int index, ZIPENTRY* ze) { throw new NotImplementedException("[zip]"); }
    internal static uint azh(TUnzip* b, sbyte* name, bool ic, int* index, ZIPENTRY* ze) { throw new NotImplementedException("[zip]"); }
    internal static uint azi(TUnzip* b, int index, void* dst, uint len, uint flags) { throw new NotImplementedException("[zip]"); }
}
