// Stand-in declarations of outside types: Win32, the C runtime, the MSVC C++ library (32-bit layouts),
// zlib 1.1.3 and the zip reader (32-bit layouts), and the C++/CLI runtime's namespace g.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 declares this handle type with one int member named unused; this stub, like the three
/// handle types after it, declares no member and keeps only the 4-byte size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HKEY__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct SERVICE_STATUS_HANDLE__
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HZIP__
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct _iobuf
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct _SECURITY_ATTRIBUTES
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _FILETIME
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _SYSTEMTIME
{
}

[StructLayout(LayoutKind.Sequential, Size = 320)]
[NativeCppClass]
internal struct _WIN32_FIND_DATAA
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _TOKEN_PRIVILEGES
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _LUID
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct _OVERLAPPED
{
}

[StructLayout(LayoutKind.Sequential, Size = 104)]
[NativeCppClass]
internal struct _STARTUPINFOA
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct _PROCESS_INFORMATION
{
}

[StructLayout(LayoutKind.Sequential, Size = 148)]
[NativeCppClass]
internal struct _OSVERSIONINFOA
{
}

[StructLayout(LayoutKind.Sequential, Size = 172)]
[NativeCppClass]
internal struct _TIME_ZONE_INFORMATION
{
}

[StructLayout(LayoutKind.Sequential, Size = 704)]
[NativeCppClass]
internal struct _IP_ADAPTER_INFO
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 408)]
[NativeCppClass]
internal struct WSAData
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct sockaddr
{
}

/// <summary>
/// Sized as the Win32 SERVICE_STATUS with its seven 32-bit fields, but this stub declares none of
/// them, so code reaches dwServiceType, dwCurrentState and the rest only by byte offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct _SERVICE_STATUS
{
}

// Two pointers in the stand-in's natural layout: the service's name, its ServiceMain.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SERVICE_TABLE_ENTRYA
{
    internal sbyte* lpServiceName;
    internal void* lpServiceProc;
}

internal enum _GET_FILEEX_INFO_LEVELS
{
}

// 0 attrib, 4 time_create, 8 time_access, 12 time_write, 16 size, 20 name[260]
[StructLayout(LayoutKind.Sequential, Size = 280)]
[NativeCppClass]
internal struct _finddata32_t
{
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct tm
{
}

// zlib 1.1.3 z_stream, 32-bit: 0 next_in, 4 avail_in, 8 total_in, 12 next_out, 16 avail_out, 20 total_out,
// 24 msg, 28 state, 32 zalloc, 36 zfree, 40 opaque, 44 data_type, 48 adler, 52 reserved.
[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
internal struct old_z_stream_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 56)]
[NativeCppClass]
internal struct z_stream_s
{
}

// inflate state: 0 mode, 4 sub, 12 nowrap, 16 wbits, 20 blocks (here the system-zlib stream).
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct very_old_internal_state
{
}

// deflate state up to 5816 (bi_valid at 5812); 5816 holds the system-zlib deflate stream.
[StructLayout(LayoutKind.Sequential, Size = 5820)]
[NativeCppClass]
internal struct old_internal_state
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ct_data_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct LUFILE
{
}

[StructLayout(LayoutKind.Sequential, Size = 128)]
[NativeCppClass]
internal struct unz_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
[NativeCppClass]
internal struct file_in_zip_read_info_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct unz_file_info_internal_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct unz_file_info_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct tm_unz_s
{
}

[StructLayout(LayoutKind.Sequential, Size = 572)]
[NativeCppClass]
internal struct TUnzip
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct TUnzipHandleData
{
}

[StructLayout(LayoutKind.Sequential, Size = 300)]
[NativeCppClass]
internal struct ZIPENTRY
{
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    [NativeCppClass]
    internal struct basic_string
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    [NativeCppClass]
    internal struct exception
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct logic_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct runtime_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct _Fac_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct locale
    {
        // 0 vtable, 4 references
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [NativeCppClass]
        internal struct facet
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct _Container_base_aux
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct ios_base
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_ios
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_streambuf
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_istream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_ostream
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        [NativeCppClass]
        internal struct sentry
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_ifstream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    [NativeCppClass]
    internal struct basic_ofstream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct fpos
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct ManagedHandle
{
}

namespace CrtImplementationDetails
{
    internal class Progress
    {
        internal enum State
        {
            Uninitialized,
            Started,
            Initialized
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct LanguageSupport
    {
    }

    internal class ThisModule
    {
    }
}

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal unsafe delegate void LPSERVICE_MAIN_FUNCTIONA(uint dwNumServicesArgs, sbyte** lpServiceArgVectors);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate void LPHANDLER_FUNCTION(uint dwControl);
