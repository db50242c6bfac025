// The module's own native classes, in the 32-bit layouts that the offsets of Module1.cs fix.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Twelve bytes, embedded at 16 of CVNAgent and at 620 of CSetupServer, where it is the last member
/// (620 + 12 = 632); ConstructAgent resets both copies.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct CVersion
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass]
internal struct NameAndVersion
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct CAgentBaseServer
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct CUpgradeServer
{
}

[StructLayout(LayoutKind.Sequential, Size = 632)]
[NativeCppClass]
internal struct CSetupServer
{
    [StructLayout(LayoutKind.Sequential, Size = 44)]
    [NativeCppClass]
    internal struct s_VNAPPDATA
    {
    }
}

/// <summary>
/// ConstructAgent zeroes all 600 bytes; 16 holds a CVersion and 32 the owned CSetupServer, which
/// DestroyAgent deletes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 600)]
[NativeCppClass]
internal struct CVNAgent
{
}

// 0 name (std::string), 28 Interface*, 32 SERVICE_STATUS, 60 status handle, 64 stop event.
[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass]
internal struct CNTService
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    internal struct Interface
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct CLogger
{
}

/// <summary>
/// ConstructLogFile zeroes exactly these 140 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 140)]
[NativeCppClass]
internal struct CLogFile
{
}

/// <summary>
/// Size 1 is the smallest size a struct can have, the same as a C++ class with no data members.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CControlServer
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct CUpgradeFileManager
{
    [StructLayout(LayoutKind.Sequential, Size = 6)]
    [NativeCppClass]
    internal struct ConsistencyDetails
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 164)]
[NativeCppClass]
internal struct IF2UpgHdr
{
}

internal enum IF2UpgType
{
}

internal enum IF2Comp
{
}

internal enum IFUCUInstState
{
}

/// <summary>
/// The casts in CZLib.cs read the first 8272 bytes of a CZLibArchive as this class.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8272)]
[NativeCppClass]
internal struct CZLib
{
}

/// <summary>
/// After CZLib's 8272 bytes come three 260-byte paths: the input folder at 8272, the output root at
/// 8532 and RunArchive's copy of the input at 8792, ending at 9052.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 9052)]
[NativeCppClass]
internal struct CZLibArchive
{
}

// The module's own native list and path library (QSR_*), whose functions are not in this image.
internal enum e_QSR_RESULT
{
}

internal enum e_QS_PathType
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct s_QS_List
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct s_QS_ListNode
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct s_QS_Time
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct QSR_FileHandle__
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct NativeBlockA
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
[NativeCppClass]
internal struct NativeBlockB
{
}
