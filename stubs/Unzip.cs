// Stand-in for the zip reader's members that the module calls and does not hold (the TUnzip methods, the
// LUFILE reading and the unz* functions under them), written from their callers and the zip format.
// Result codes: 0 ok, 0x100 handle not duplicated, 0x200 no file, 0x400 write, 0x500 not found, 0x600 more (a short buffer),
// 0x700 corrupt, 0x800 read, 0x10000 arguments.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    internal static uint lasterrorU;

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* CreateFileA(sbyte* A_0, uint A_1, uint A_2, _SECURITY_ATTRIBUTES* A_3, uint A_4, uint A_5, void* A_6);

    // flags: 1 a handle, 2 a file name, 3 a block of memory of len bytes
    internal static LUFILE* lufopen(void* z, uint len, uint flags, uint* err)
    {
        void* h = null;
        if (flags == 1 && DuplicateHandle(GetCurrentProcess(), z, GetCurrentProcess(), &h, 0u, 0, 2u) == 0)
        {
            *err = 256u;
            return null;
        }
        if (flags == 2)
        {
            h = CreateFileA((sbyte*)z, 0x80000000u, 1u, null, 3u, 128u, null);
            if (h == (void*)(-1))
            {
                *err = 512u;
                return null;
            }
        }
        byte* f = (byte*)@new(28u);
        f[0] = (byte)(flags != 3 ? 1 : 0);
        f[1] = (byte)(flags == 3 || GetFileType(h) == 1 ? 1 : 0);
        *(int*)&f[4] = (int)h;
        f[8] = 0;
        *(int*)&f[12] = flags != 3 ? (int)SetFilePointer(h, 0, null, 1u) : 0;
        *(int*)&f[16] = (int)z;
        *(int*)&f[20] = (int)len;
        *(int*)&f[24] = 0;
        *err = 0u;
        return (LUFILE*)f;
    }

    internal static uint lufread(void* ptr, uint size, uint n, LUFILE* stream)
    {
        byte* f = (byte*)stream;
        uint toread = size * n;
        if (f[0] != 0)
        {
            uint red;
            if (ReadFile((void*)*(int*)&f[4], ptr, toread, &red, null) == 0)
            {
                f[8] = 1;
            }
            return red / size;
        }
        if (*(int*)&f[24] + toread > (uint)*(int*)&f[20])
        {
            toread = *(int*)&f[24] < *(int*)&f[20] ? (uint)(*(int*)&f[20] - *(int*)&f[24]) : 0u;
        }
        byte* from = (byte*)*(int*)&f[16] + *(int*)&f[24];
        for (uint i = 0u; i < toread; i++)
        {
            ((byte*)ptr)[i] = from[i];
        }
        *(int*)&f[24] += (int)toread;
        return toread / size;
    }

    internal static int unzlocal_getByte(LUFILE* fin, int* pi)
    {
        byte c;
        if (lufread(&c, 1u, 1u, fin) == 1u)
        {
            *pi = c;
            return 0;
        }
        return luferror(fin) != 0 ? -1 : 0;
    }

    // a little-endian value of width bytes
    internal static int unzlocal_getValue(LUFILE* fin, int width, uint* pX)
    {
        uint x = 0u;
        for (int i = 0; i < width; i++)
        {
            int b = 0;
            if (unzlocal_getByte(fin, &b) != 0)
            {
                *pX = 0u;
                return -1;
            }
            x |= (uint)b << (i * 8);
        }
        *pX = x;
        return 0;
    }

    internal static unz_s* unzOpenInternal(LUFILE* fin)
    {
        uint central_pos = unzlocal_SearchCentralDir(fin);
        byte* us = (byte*)malloc(128u);
        uint* field = stackalloc uint[8];
        int err = central_pos == 0 || lufseek(fin, (int)central_pos, 0) != 0 ? -1 : 0;
        int[] widths = { 4, 2, 2, 2, 2, 4, 4, 2 };
        for (int i = 0; i < 8 && err == 0; i++)
        {
            err = unzlocal_getValue(fin, widths[i], &field[i]);
        }
        if (err == 0 && (field[4] != field[3] || field[2] != 0 || field[1] != 0 || central_pos + (uint)*(int*)&((byte*)fin)[12] < field[6] + field[5]))
        {
            err = -103;
        }
        if (err != 0)
        {
            lufclose(fin);
            free(us);
            return null;
        }
        *(int*)us = (int)fin;
        *(int*)&us[4] = (int)field[3];
        *(int*)&us[8] = (int)field[7];
        *(int*)&us[12] = (int)(central_pos + (uint)*(int*)&((byte*)fin)[12] - (field[6] + field[5]));
        *(int*)&us[28] = (int)central_pos;
        *(int*)&us[32] = (int)field[5];
        *(int*)&us[36] = (int)field[6];
        *(int*)&us[124] = 0;
        *(int*)&((byte*)fin)[12] = 0;
        unzGoToFirstFile((unz_s*)us);
        return (unz_s*)us;
    }

    // reads n bytes of a name, an extra field or a comment into buf of size bytes, 0-terminated where it fits
    internal static int unzlocal_ReadPart(LUFILE* fin, uint n, void* buf, uint size, int* lSeek)
    {
        if (buf == null)
        {
            *lSeek += (int)n;
            return 0;
        }
        uint read = n < size ? n : size;
        if (n < size)
        {
            ((byte*)buf)[n] = 0;
        }
        if (*lSeek != 0 && lufseek(fin, *lSeek, 1) != 0)
        {
            return -1;
        }
        *lSeek = (int)(n - read);
        return read > 0 && lufread(buf, read, 1u, fin) != 1u ? -1 : 0;
    }

    internal static int unzlocal_GetCurrentFileInfoInternal(unz_s* file, unz_file_info_s* pfile_info, unz_file_info_internal_s* pfile_info_internal, sbyte* szFileName, uint fileNameBufferSize, void* extraField, uint extraFieldBufferSize, sbyte* szComment, uint commentBufferSize)
    {
        if (file == null)
        {
            return -102;
        }
        byte* s = (byte*)file;
        LUFILE* fin = (LUFILE*)*(int*)s;
        uint* info = stackalloc uint[20];
        uint magic = 0u;
        uint offset = 0u;
        int err = lufseek(fin, *(int*)&s[20] + *(int*)&s[12], 0) != 0 || unzlocal_getValue(fin, 4, &magic) != 0 ? -1 : 0;
        if (err == 0 && magic != 0x02014b50u)
        {
            err = -103;
        }
        int[] widths = { 2, 2, 2, 2, 4, 4, 4, 4, 2, 2, 2, 2, 2, 4 };
        for (int i = 0; i < 14 && err == 0; i++)
        {
            err = unzlocal_getValue(fin, widths[i], &info[i]);
        }
        if (err == 0)
        {
            err = unzlocal_getValue(fin, 4, &offset);
        }
        unzlocal_DosDateToTmuDate(info[4], (tm_unz_s*)&info[14]);
        int lSeek = 0;
        if (err == 0)
        {
            err = unzlocal_ReadPart(fin, info[8], szFileName, fileNameBufferSize, &lSeek);
        }
        if (err == 0)
        {
            err = unzlocal_ReadPart(fin, info[9], extraField, extraFieldBufferSize, &lSeek);
        }
        if (err == 0)
        {
            err = unzlocal_ReadPart(fin, info[10], szComment, commentBufferSize, &lSeek);
        }
        if (err == 0 && pfile_info != null)
        {
            for (int i = 0; i < 20; i++)
            {
                ((uint*)pfile_info)[i] = info[i];
            }
        }
        if (err == 0 && pfile_info_internal != null)
        {
            *(uint*)pfile_info_internal = offset;
        }
        return err;
    }

    /// <summary>
    /// zlib's minizip unzLocateFile returns UNZ_PARAMERROR for a null file or for a name of 256
    /// characters or more; this stub checks neither and refuses only when there is no current file
    /// (-100, UNZ_END_OF_LIST_OF_FILE).
    /// </summary>
    internal static int unzLocateFile(unz_s* file, sbyte* szFileName, int iCaseSensitivity)
    {
        byte* s = (byte*)file;
        if (*(int*)&s[24] == 0)
        {
            return -100;
        }
        int num_fileSaved = *(int*)&s[16];
        int pos_in_central_dirSaved = *(int*)&s[20];
        sbyte* current = stackalloc sbyte[257];
        int err = unzGoToFirstFile(file);
        while (err == 0)
        {
            unzGetCurrentFileInfo(file, null, current, 256u, null, 0u, null, 0u);
            if (unzStringFileNameCompare(current, szFileName, iCaseSensitivity) == 0)
            {
                return 0;
            }
            err = unzGoToNextFile(file);
        }
        *(int*)&s[16] = num_fileSaved;
        *(int*)&s[20] = pos_in_central_dirSaved;
        unzlocal_GetCurrentFileInfoInternal(file, (unz_file_info_s*)&s[40], (unz_file_info_internal_s*)&s[120], null, 0u, null, 0u, null, 0u);
        return err;
    }

    // the local header: its name and extra field lengths (iSizeVar), where its extra field lies
    internal static int unzlocal_CheckCurrentFileCoherencyHeader(unz_s* file, uint* piSizeVar, uint* poffset_local_extrafield, uint* psize_local_extrafield)
    {
        byte* s = (byte*)file;
        uint* local = stackalloc uint[10];
        int[] widths = { 4, 2, 2, 2, 4, 4, 4, 4, 2, 2 };
        if (lufseek((LUFILE*)*(int*)s, *(int*)&s[120] + *(int*)&s[12], 0) != 0)
        {
            return -1;
        }
        for (int i = 0; i < 10; i++)
        {
            if (unzlocal_getValue((LUFILE*)*(int*)s, widths[i], &local[i]) != 0)
            {
                return -1;
            }
        }
        uint method = (uint)*(int*)&s[52];
        if (local[0] != 0x04034b50u || local[3] != method || (method != 0 && method != 8) || local[8] != (uint)*(int*)&s[72])
        {
            return -103;
        }
        *piSizeVar = local[8] + local[9];
        *poffset_local_extrafield = (uint)*(int*)&s[120] + 30u + local[8];
        *psize_local_extrafield = local[9];
        return 0;
    }

    internal static int unzOpenCurrentFile(unz_s* file)
    {
        byte* s = (byte*)file;
        if (file == null || *(int*)&s[24] == 0)
        {
            return -102;
        }
        if (*(int*)&s[124] != 0)
        {
            unzCloseCurrentFile(file);
        }
        uint iSizeVar, offset_local_extrafield, size_local_extrafield;
        if (unzlocal_CheckCurrentFileCoherencyHeader(file, &iSizeVar, &offset_local_extrafield, &size_local_extrafield) != 0)
        {
            return -103;
        }
        // minizip's unzOpenCurrentFile returns UNZ_INTERNALERROR when either allocation fails;
        // this stub uses the results of calloc and malloc without checking them.
        byte* p = (byte*)calloc(1u, 108u);
        sbyte* version = stackalloc sbyte[] { (sbyte)'1', (sbyte)'.', (sbyte)'1', (sbyte)'.', (sbyte)'3', 0 };
        *(int*)p = (int)malloc(16384u);
        *(int*)&p[68] = (int)offset_local_extrafield;
        *(int*)&p[72] = (int)size_local_extrafield;
        *(int*)&p[84] = *(int*)&s[60];
        *(int*)&p[100] = *(int*)&s[52];
        *(int*)&p[96] = *(int*)s;
        *(int*)&p[104] = *(int*)&s[12];
        if (*(int*)&s[52] != 0 && inflateInit2_((old_z_stream_s*)(p + 4), -15, version, 56) == 0)
        {
            *(int*)&p[64] = 1;
        }
        *(int*)&p[88] = *(int*)&s[64];
        *(int*)&p[92] = *(int*)&s[68];
        *(int*)&p[60] = *(int*)&s[120] + 30 + (int)iSizeVar;
        *(int*)&s[124] = (int)p;
        return 0;
    }

    internal static int unzReadCurrentFile(unz_s* file, void* buf, uint len, bool* reached_eof)
    {
        *reached_eof = false;
        byte* p = (byte*)*(int*)&((byte*)file)[124];
        if (p == null)
        {
            return -102;
        }
        if (len == 0)
        {
            return 0;
        }
        byte* zs = p + 4;
        *(int*)&zs[12] = (int)buf;
        *(int*)&zs[16] = (int)(len > (uint)*(int*)&p[92] ? (uint)*(int*)&p[92] : len);
        int iRead = 0;
        while (*(int*)&zs[16] > 0)
        {
            if (*(int*)&zs[4] == 0 && *(int*)&p[88] > 0)
            {
                int uReadThis = *(int*)&p[88] < 16384 ? *(int*)&p[88] : 16384;
                if (lufseek((LUFILE*)*(int*)&p[96], *(int*)&p[60] + *(int*)&p[104], 0) != 0 || lufread((void*)*(int*)p, (uint)uReadThis, 1u, (LUFILE*)*(int*)&p[96]) != 1u)
                {
                    return -1;
                }
                *(int*)&p[60] += uReadThis;
                *(int*)&p[88] -= uReadThis;
                *(int*)zs = *(int*)p;
                *(int*)&zs[4] = uReadThis;
            }
            byte* bufBefore = (byte*)*(int*)&zs[12];
            int err = 0;
            if (*(int*)&p[100] == 0)
            {
                int uDoCopy = *(int*)&zs[16] < *(int*)&zs[4] ? *(int*)&zs[16] : *(int*)&zs[4];
                if (uDoCopy == 0)
                {
                    return -103;
                }
                for (int i = 0; i < uDoCopy; i++)
                {
                    bufBefore[i] = ((byte*)*(int*)zs)[i];
                }
                *(int*)zs += uDoCopy;
                *(int*)&zs[4] -= uDoCopy;
                *(int*)&zs[12] += uDoCopy;
                *(int*)&zs[16] -= uDoCopy;
                *(int*)&zs[20] += uDoCopy;
            }
            else
            {
                err = inflate((old_z_stream_s*)zs, 2);
            }
            int uOutThis = (int)((byte*)*(int*)&zs[12] - bufBefore);
            *(int*)&p[80] = (int)crc32((uint)*(int*)&p[80], bufBefore, (uint)uOutThis);
            *(int*)&p[92] -= uOutThis;
            iRead += uOutThis;
            if (err == 1 || *(int*)&p[92] == 0)
            {
                *reached_eof = true;
                return iRead;
            }
            if (err != 0)
            {
                return err == -5 ? -103 : err;
            }
        }
        return iRead;
    }

    internal static void GoToItem(unz_s* uf, int index)
    {
        if (index < *(int*)&((byte*)uf)[16])
        {
            unzGoToFirstFile(uf);
        }
        while (*(int*)&((byte*)uf)[16] < index && unzGoToNextFile(uf) == 0)
        {
        }
    }

    // each level of dir below root made as a folder
    internal static void EnsureDirectory(sbyte* root, sbyte* dir)
    {
        sbyte* path = stackalloc sbyte[524];
        int n = 0;
        while (root != null && *root != 0 && n < 260)
        {
            path[n++] = *root++;
        }
        for (; *dir != 0 && n < 523; dir++)
        {
            if ((*dir == '/' || *dir == '\\') && n > 0)
            {
                path[n] = 0;
                CreateDirectoryA(path, null);
            }
            path[n++] = *dir;
        }
        path[n] = 0;
        CreateDirectoryA(path, null);
    }

    internal static uint TUnzipOpen(TUnzip* b, void* z, uint len, uint flags)
    {
        byte* t = (byte*)b;
        if (flags < 1 || flags > 3)
        {
            return 65536u;
        }
        uint n = GetCurrentDirectoryA(258u, (sbyte*)t + 312);
        t[312 + n] = (byte)'/';
        t[313 + n] = 0;
        uint e;
        LUFILE* f = lufopen(z, len, flags, &e);
        if (f == null)
        {
            return e;
        }
        *(int*)t = (int)unzOpenInternal(f);
        return *(int*)t == 0 ? 0x700u : 0u;
    }

    // index -1 gives the number of items
    internal static uint TUnzipGet(TUnzip* b, int index, ZIPENTRY* ze)
    {
        byte* t = (byte*)b;
        byte* uf = (byte*)*(int*)t;
        byte* e = (byte*)ze;
        if (index < -1 || index >= *(int*)&uf[4])
        {
            return 65536u;
        }
        if (*(int*)&t[4] != -1)
        {
            unzCloseCurrentFile((unz_s*)uf);
        }
        *(int*)&t[4] = -1;
        if (index == *(int*)&t[308] && index != -1)
        {
            for (int i = 0; i < 300; i++)
            {
                e[i] = t[8 + i];
            }
            return 0u;
        }
        for (int i = 0; i < 300; i++)
        {
            e[i] = 0;
        }
        if (index == -1)
        {
            *(int*)e = *(int*)&uf[4];
            return 0u;
        }
        GoToItem((unz_s*)uf, index);
        byte* ufi = stackalloc byte[80];
        uint iSizeVar, offset, extralen;
        if (unzGetCurrentFileInfo((unz_s*)uf, (unz_file_info_s*)ufi, (sbyte*)e + 4, 259u, null, 0u, null, 0u) != 0 || unzlocal_CheckCurrentFileCoherencyHeader((unz_s*)uf, &iSizeVar, &offset, &extralen) != 0)
        {
            return 0x700u;
        }
        *(int*)e = *(int*)&uf[16];
        uint a = *(uint*)&ufi[52];
        int host = *(int*)ufi >> 8;
        bool dos = host == 0 || host == 7 || host == 11 || host == 14;
        bool isdir = dos ? (a & 0x10) != 0 : (a & 0x40000000) != 0;
        bool readOnly = dos ? (a & 1) != 0 : (a & 0x00800000) == 0;
        int n = *(int*)&ufi[32];
        isdir |= n > 0 && (e[3 + n] == '/' || e[3 + n] == '\\');
        *(int*)&e[264] = (isdir ? 0x10 : 0) | (!dos || (a & 0x20) != 0 ? 0x20 : 0) | (readOnly ? 1 : 0) | (dos ? (int)(a & 6) : 0);
        *(int*)&e[292] = *(int*)&ufi[24];
        *(int*)&e[296] = *(int*)&ufi[28];
        // The zip reader converts this DOS time from local time with LocalFileTimeToFileTime and
        // then prefers any extended-timestamp ("UT") extra field; this stub stores the unconverted
        // DOS time as all three times and reads no extra field.
        uint dosDate = *(uint*)&ufi[16];
        DosDateTimeToFileTime((ushort)(dosDate >> 16), (ushort)dosDate, (_FILETIME*)&e[268]);
        *(long*)&e[276] = *(long*)&e[268];
        *(long*)&e[284] = *(long*)&e[268];
        for (int i = 0; i < 300; i++)
        {
            t[8 + i] = e[i];
        }
        *(int*)&t[308] = index;
        return 0u;
    }

    // by name; ic: ignoring case
    internal static uint TUnzipFind(TUnzip* b, sbyte* name, bool ic, int* index, ZIPENTRY* ze)
    {
        byte* t = (byte*)b;
        if (unzLocateFile((unz_s*)*(int*)t, name, ic ? 2 : 1) != 0)
        {
            if (index != null)
            {
                *index = -1;
            }
            if (ze != null)
            {
                for (int i = 0; i < 300; i++)
                {
                    ((byte*)ze)[i] = 0;
                }
                *(int*)ze = -1;
            }
            return 0x500u;
        }
        if (*(int*)&t[4] != -1)
        {
            unzCloseCurrentFile((unz_s*)*(int*)t);
        }
        *(int*)&t[4] = -1;
        int i2 = *(int*)&((byte*)*(int*)t)[16];
        if (index != null)
        {
            *index = i2;
        }
        return ze != null ? TUnzipGet(b, i2, ze) : 0u;
    }

    // to a block of memory of len bytes (3), to a file name under the root folder (2), to a handle (1)
    internal static uint TUnzipUnzip(TUnzip* b, int index, void* dst, uint len, uint flags)
    {
        byte* t = (byte*)b;
        unz_s* uf = (unz_s*)*(int*)t;
        bool reached_eof;
        if (flags < 1 || flags > 3 || index < 0 || index >= *(int*)&((byte*)uf)[4])
        {
            return 65536u;
        }
        if (flags == 3)
        {
            if (index != *(int*)&t[4])
            {
                if (*(int*)&t[4] != -1)
                {
                    unzCloseCurrentFile(uf);
                }
                GoToItem(uf, index);
                unzOpenCurrentFile(uf);
                *(int*)&t[4] = index;
            }
            int res = unzReadCurrentFile(uf, dst, len, &reached_eof);
            if (res <= 0 || reached_eof)
            {
                *(int*)&t[4] = -1;
                if (unzCloseCurrentFile(uf) != 0 || res < 0)
                {
                    return res == -1 ? 0x800u : 0x700u;
                }
            }
            return reached_eof || res == 0 ? 0u : 0x600u;
        }
        byte* ze = stackalloc byte[300];
        uint err = TUnzipGet(b, index, (ZIPENTRY*)ze);
        if (err != 0)
        {
            return err;
        }
        sbyte* ufn = (sbyte*)dst;
        if ((*(int*)&ze[264] & 0x10) != 0)
        {
            if (flags == 2)
            {
                EnsureDirectory(*ufn == '/' || *ufn == '\\' ? null : (sbyte*)t + 312, ufn);
            }
            return 0u;
        }
        void* h = dst;
        if (flags == 2)
        {
            sbyte* fn = stackalloc sbyte[524];
            int n = 0;
            int lastSlash = -1;
            for (sbyte* c = *ufn == '/' || *ufn == '\\' ? null : (sbyte*)t + 312; c != null && *c != 0 && n < 260; c++)
            {
                fn[n++] = *c;
            }
            int rootLength = n;
            for (sbyte* c = ufn; *c != 0 && n < 523; c++)
            {
                lastSlash = *c == '/' || *c == '\\' ? n : lastSlash;
                fn[n++] = *c;
            }
            fn[n] = 0;
            if (lastSlash > rootLength)
            {
                fn[lastSlash] = 0;
                EnsureDirectory(null, fn);
                fn[lastSlash] = (sbyte)'/';
            }
            h = CreateFileA(fn, 0x40000000u, 0u, null, 2u, (uint)*(int*)&ze[264], null);
            if (h == (void*)(-1))
            {
                return 512u;
            }
        }
        unzOpenCurrentFile(uf);
        byte* buf = (byte*)malloc(16384u);
        bool haderr = false;
        int got;
        while ((got = unzReadCurrentFile(uf, buf, 16384u, &reached_eof)) > 0)
        {
            uint writ;
            if (WriteFile(h, buf, (uint)got, &writ, null) == 0)
            {
                haderr = true;
                break;
            }
        }
        free(buf);
        bool corrupt = got < 0 | unzCloseCurrentFile(uf) != 0;
        if (!haderr && !corrupt && GetFileType(h) == 1)
        {
            SetFileTime(h, (_FILETIME*)&ze[276], (_FILETIME*)&ze[268], (_FILETIME*)&ze[284]);
        }
        if (flags == 2)
        {
            CloseHandle(h);
        }
        return got == -1 ? 0x800u : corrupt ? 0x700u : haderr ? 0x400u : 0u;
    }
}
