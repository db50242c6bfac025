// The zlib compressor's work: each file under the input path compressed (or extracted) to the same relative
// name below the output path, on a thread of its own.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Cdecl, with one void* argument and no result, matching the start routine type that _beginthread
/// expects.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal unsafe delegate void ThreadProc(void* arg);

internal unsafe partial class Module1
{
    /// <summary>
    /// Held in static fields so that the delegates behind the thread start pointers stay reachable
    /// while the threads run.
    /// </summary>
    internal static ThreadProc compressThreadProc = CompressThreadProc;

    internal static ThreadProc extractThreadProc = ExtractThreadProc;

    /// <summary>
    /// A stack size of 0 gives the default stack; _beginthread returns -1 cast to a pointer when
    /// the thread cannot be created.
    /// </summary>
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _beginthread(void* A_0, uint A_1, void* A_2);

    internal static CZLibArchive* ConstructZLibArchive(CZLibArchive* b)
    {
        for (int i = 0; i < 9052; i += 4)
        {
            *(int*)&((byte*)b)[i] = 0;
        }
        return b;
    }

    /// <summary>
    /// Returns at once; the archive is the thread's argument and is used until the stop callback,
    /// so it has to outlive the thread.
    /// </summary>
    internal static void* StartCompress(CZLibArchive* b)
    {
        return _beginthread(Marshal.GetFunctionPointerForDelegate(compressThreadProc).ToPointer(), 0u, b);
    }

    internal static void* StartExtract(CZLibArchive* b)
    {
        return _beginthread(Marshal.GetFunctionPointerForDelegate(extractThreadProc).ToPointer(), 0u, b);
    }

    /// <summary>
    /// Copies head, then sep unless it is 0, then tail, and ends with a 0. dst is not
    /// bounds-checked and needs room for both strings plus two bytes. For example, head "in", tail
    /// "a.txt" and sep '/' give "in/a.txt"; with sep 0 they give "ina.txt".
    /// </summary>
    internal static sbyte* JoinPath(sbyte* dst, sbyte* head, sbyte* tail, sbyte sep)
    {
        sbyte* p = dst;
        while (*head != 0)
        {
            *p++ = *head++;
        }
        if (sep != 0)
        {
            *p++ = sep;
        }
        while (*tail != 0)
        {
            *p++ = *tail++;
        }
        *p = 0;
        return dst;
    }

    // one file through the stream at 4, buffer by buffer, to its stream end
    internal static void CodeFile(CZLibArchive* b, sbyte* full, bool extract)
    {
        byte* z = (byte*)b;
        sbyte* rb = stackalloc sbyte[] { (sbyte)'r', (sbyte)'b', 0 };
        sbyte* wb = stackalloc sbyte[] { (sbyte)'w', (sbyte)'b', 0 };
        sbyte* output = stackalloc sbyte[524];
        // Both files are opened in binary. The output name is the output root at 8532 joined, with
        // no separator, to what AppendFullPath returns for the input.
        _iobuf* input = fopen(full, rb);
        _iobuf* written = input != null ? fopen(JoinPath(output, (sbyte*)z + 8532, AppendFullPath(b, full), 0), wb) : null;
        // A file that cannot be opened on either side is reported as skipped and leaves the error
        // at 76 untouched, so the walk goes on.
        if (written == null)
        {
            if (input != null)
            {
                fclose(input);
            }
            OnFileSkipped((CZLib*)b, full);
            return;
        }
        *(int*)&z[64] = (int)input;
        *(int*)&z[68] = (int)written;
        *(int*)&z[72] = _filelength(_fileno(input));
        *(int*)&z[8] = 0;
        *(int*)&z[16] = (int)(z + 4176);
        *(int*)&z[20] = 4096;
        // The stream now has no input (avail_in at 8 is 0), and next_out and avail_out (16, 20)
        // point at the 4096-byte buffer at 4176. 64, 68 and 72 hold the two files and the input's
        // length. 76 is the run's error code, and setting it ends both this loop and WalkFolder's
        // loop.
        int ret = 0;
        while (ret == 0 && *(int*)&z[76] == 0)
        {
            int filled = FillInputBuffer((CZLib*)b);
            // Deflate gets Z_NO_FLUSH (0) while FillInputBuffer returns nonzero and Z_FINISH (4)
            // once it returns 0; inflate always runs with Z_NO_FLUSH and stops at the stream's own
            // end marker.
            ret = extract ? inflate((old_z_stream_s*)(z + 4), 0) : deflate((old_z_stream_s*)(z + 4), filled != 0 ? 0 : 4);
            // The buffer is written out when it is full (avail_out 0) or at Z_STREAM_END (1), so
            // the last partial buffer is kept.
            if (*(int*)&z[20] == 0 || ret == 1)
            {
                FlushOutputBuffer((CZLib*)b);
            }
            if (extract)
            {
                OnExtractProgress((CZLib*)b, GetProgressPercent((CZLib*)b));
            }
            else
            {
                OnCompressProgress((CZLib*)b, GetProgressPercent((CZLib*)b));
            }
        }
        // Any result other than Z_OK or Z_STREAM_END, such as Z_DATA_ERROR (-3) or Z_BUF_ERROR
        // (-5), becomes the run's error unless one is already set.
        if (ret != 1 && *(int*)&z[76] == 0)
        {
            *(int*)&z[76] = ret;
        }
        fclose(input);
        fclose(written);
        if (extract)
        {
            OnFileExtracted((CZLib*)b, full);
        }
        else
        {
            OnFileCompressed((CZLib*)b, full);
        }
    }

    // the folder made below the output path, then each of its files and folders until one fails; false when dir can't be read
    internal static bool WalkFolder(CZLibArchive* b, sbyte* dir, bool extract, bool* first)
    {
        byte* z = (byte*)b;
        sbyte* all = stackalloc sbyte[] { (sbyte)'*', 0 };
        sbyte* path = stackalloc sbyte[524];
        byte* found = stackalloc byte[280];
        int h = _findfirst32(JoinPath(path, dir, all, (sbyte)'/'), (_finddata32_t*)found);
        if (h == -1)
        {
            return false;
        }
        // Makes the mirror folder before any file in it is written; _mkdir's result is ignored, so
        // a folder that already exists does not stop the walk.
        _mkdir(JoinPath(path, (sbyte*)z + 8532, AppendFullPath(b, dir), 0));
        do
        {
            sbyte* name = (sbyte*)found + 20;
            // Skips the . and .. entries; in a do-while, continue jumps to the condition, so the
            // search still advances.
            if (name[0] == '.' && (name[1] == 0 || name[1] == '.' && name[2] == 0))
            {
                continue;
            }
            JoinPath(path, dir, name, (sbyte)'/');
            // 0x10 is _A_SUBDIR: subfolders are walked depth-first, and their false result is
            // ignored.
            if ((*(int*)found & 0x10) != 0)
            {
                WalkFolder(b, path, extract, first);
                continue;
            }
            // RunArchive initialises the stream only once, so each file after the first resets it
            // first, and each file is therefore coded as a complete stream of its own.
            if (!*first)
            {
                if (extract)
                {
                    inflateReset((old_z_stream_s*)(z + 4));
                }
                else
                {
                    deflateReset((old_z_stream_s*)(z + 4));
                }
            }
            *first = false;
            CodeFile(b, path, extract);
        }
        while (*(int*)&z[76] == 0 && _findnext32(h, (_finddata32_t*)found) == 0);
        _findclose(h);
        return true;
    }

    /// <summary>
    /// Fires the start callback, sets up the stream, walks the folder, ends the stream, then fires
    /// the result and stop callbacks; the last two run on every path, failure included.
    /// </summary>
    internal static void RunArchive(CZLibArchive* b, bool extract)
    {
        byte* z = (byte*)b;
        sbyte* version = stackalloc sbyte[] { (sbyte)'1', (sbyte)'.', (sbyte)'1', (sbyte)'.', (sbyte)'3', 0 };
        if (extract)
        {
            OnExtractStart((CZLib*)b);
        }
        else
        {
            OnCompressStart((CZLib*)b);
        }
        *(int*)&z[76] = 0;
        // Copies the input path at 8272 to 8792, at most 260 bytes including the terminator.
        strcpy_s((sbyte*)z + 8792, 260u, (sbyte*)z + 8272);
        // Level -1 is Z_DEFAULT_COMPRESSION; the version string and 56, the 32-bit size of
        // z_stream, let zlib check that the caller's stream layout matches its own.
        int ret = extract ? inflateInit_((old_z_stream_s*)(z + 4), version, 56) : deflateInit_((old_z_stream_s*)(z + 4), -1, version, 56);
        bool first = true;
        // The error is the init result when init fails, or -1 when the top folder cannot be
        // listed; in neither case has CodeFile run yet.
        if (ret != 0 || !WalkFolder(b, (sbyte*)z + 8272, extract, &first))
        {
            *(int*)&z[76] = ret != 0 ? ret : -1;
        }
        // The stream is ended only when its init succeeded.
        if (ret == 0)
        {
            if (extract)
            {
                inflateEnd((z_stream_s*)(z + 4));
            }
            else
            {
                deflateEnd((old_z_stream_s*)(z + 4));
            }
        }
        if (extract)
        {
            OnExtractResult((CZLib*)b, *(int*)&z[76]);
            OnExtractStop((CZLib*)b);
        }
        else
        {
            OnCompressResult((CZLib*)b, *(int*)&z[76]);
            OnCompressStop((CZLib*)b);
        }
    }

    /// <summary>
    /// The two entry points differ only in the flag that picks inflate or deflate throughout
    /// RunArchive, WalkFolder and CodeFile.
    /// </summary>
    internal static void CompressArchive(CZLibArchive* b)
    {
        RunArchive(b, false);
    }

    internal static void ExtractArchive(CZLibArchive* b)
    {
        RunArchive(b, true);
    }
}
