/*
 * Bridges managed code to native code for a Windows service program. It declares Win32, Winsock,
 * CRT, C++ library and QSR_ routines, and adds helpers that read and write native objects at fixed
 * byte offsets. It also holds deflate and inflate internals, a ZIP reader over LUFILE streams
 * wrapped in HZIP__ handles, upgrade-header checks built on a 32-bit word checksum, full-length
 * socket send and receive loops, and version packing. State is shared through statics: lazily
 * built agent and log-file singletons, lasterrorU for the zip calls, a facet list freed at module
 * exit, and the lock and exit-list fields. LoadModule counts domains before initialising, so
 * failure cleanup and OnAppDomainUnload can undo that count.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;
using System.Security;
using System.Threading;
using System.Security.Permissions;
using Microsoft.VisualC;

internal unsafe partial class Module1
{
    /// <summary>
    /// Once-only gate for OnAppDomainUnload. Interlocked.Exchange sets it to 1, and only the caller
    /// that saw 0 runs the exit callbacks, so the handler does its work once even though it is
    /// subscribed to both DomainUnload and ProcessExit. ResetExitFlag puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int appExitGate;

    /// <summary>
    /// ResetStartupProgress sets this back to Uninitialized; shutdownProgress, loadProgress and
    /// unloadProgress below follow the same pattern, each with its own Reset method.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State startupProgress;

    /// <summary>
    /// Cleared by ResetCleanupDone.
    /// </summary>
    [FixedAddressValueType]
    internal static bool cleanupDone;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State shutdownProgress;

    /// <summary>
    /// Enable switch for OnAppDomainUnload: while it is 0 the handler returns without touching
    /// appExitGate or the domain count. ResetExitCount sets it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCallbackEnabled;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State loadProgress;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State unloadProgress;

    /// <summary>
    /// Capacity of the per-domain exit list, in pointer slots. _initatexit_app_domain sets it to
    /// 32, which matches the 128-byte block it allocates at 4 bytes per slot.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-domain exit list block, kept only in the form returned by _encode_pointer.
    /// _initatexit_app_domain sets the end pointer equal to it, which marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static void** __onexitbegin_app_domain = null;

    [FixedAddressValueType]
    internal static void** __onexitend_app_domain = null;

    /// <summary>
    /// Raw GCHandle value for the lock object. GetManagedValue converts it back with
    /// GCHandle.FromIntPtr, and SetManagedValue and EnsureManagedValue set it to null before
    /// storing the object through SetLockObject.
    /// </summary>
    [FixedAddressValueType]
    internal static void* managedHandle;

    /// <summary>
    /// Reference count for the shared lock object. EnsureManagedValue adds one per call, starting
    /// from 0 when it creates the object; ReleaseLock and ReleaseLockDepth subtract one and call
    /// FreeLockObject when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockDepth;

    /// <summary>
    /// Declared with MethodImplOptions.Unmanaged and no DllImport, so the body is native code bound
    /// inside the module; the QSR_ and other declarations that carry only PreserveSig follow the
    /// same pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _WinMainCRTStartup();

    /// <summary>
    /// ThisCall binding: the first argument is the object the call acts on, here the string storage
    /// to construct from a zero-terminated char array, and the return value is that same object.
    /// The other ThisCall declarations share this shape.
    /// </summary>
    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_string* StringConstruct(std.basic_string* arg0, sbyte* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_string* StringConstruct(std.basic_string* arg0, std.basic_string* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void StringDestroy(std.basic_string* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* StringCStr(std.basic_string* arg0);

    /// <summary>
    /// Copies the second block into the first and returns the first, in the manner of C++ copy
    /// assignment under ThisCall.
    /// </summary>
    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern NativeBlockB* CopyNativeBlockB(NativeBlockB* arg0, NativeBlockB* arg1);

    /// <summary>
    /// Native allocation paired with delete. Every caller in this class checks the result for null
    /// before constructing into it, and frees it in a finally block if construction throws.
    /// </summary>
    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTempPathA(uint arg0, sbyte* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegCloseKey(HKEY__* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CloseHandle(void* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int AdjustTokenPrivileges(void* arg0, int arg1, _TOKEN_PRIVILEGES* arg2, uint arg3, _TOKEN_PRIVILEGES* arg4, uint* arg5);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_RenameFile(sbyte* arg0, sbyte* arg1);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_DoesFileExist(sbyte* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_CreateDirectory(sbyte* arg0, int arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FindNextFileA(void* arg0, _WIN32_FIND_DATAA* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WSAStartup(ushort arg0, WSAData* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int EnumProcessModules(void* arg0, HINSTANCE__** arg1, uint arg2, uint* arg3);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern s_QS_ListNode* QSR_ListBegin(s_QS_List* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern e_QSR_RESULT QSR_DestroyList(s_QS_List* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* QSR_ListGetItem(s_QS_ListNode* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FindClose(void* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint QSR_ListNumberOfItems(s_QS_List* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ExitWindowsEx(uint arg0, uint arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SendMessageA(HWND__* arg0, uint arg1, uint arg2, int arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* FindFirstFileA(sbyte* arg0, _WIN32_FIND_DATAA* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetModuleBaseNameA(void* arg0, HINSTANCE__* arg1, sbyte* arg2, uint arg3);

    /// <summary>
    /// TryGetValnebexFullPath passes 256 as the destination size, so the buffer it is given needs
    /// at least that many bytes.
    /// </summary>
    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int strcpy_s(sbyte* arg0, uint arg1, sbyte* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegOpenKeyExA(HKEY__* arg0, sbyte* arg1, uint arg2, uint arg3, HKEY__** arg4);

    /// <summary>
    /// Releases blocks through the array form of delete; ReleaseUpgradeHeader and ResetUpgradeState
    /// free through it.
    /// </summary>
    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DeleteArray(void* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_ClearDirectory(sbyte* arg0, int arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int LookupPrivilegeValueA(sbyte* arg0, sbyte* arg1, _LUID* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int TerminateProcess(void* arg0, uint arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CreateProcessA(sbyte* arg0, sbyte* arg1, _SECURITY_ATTRIBUTES* arg2, _SECURITY_ATTRIBUTES* arg3, int arg4, uint arg5, void* arg6, sbyte* arg7, _STARTUPINFOA* arg8, _PROCESS_INFORMATION* arg9);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WSACleanup();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SHGetSpecialFolderPathA(HWND__* arg0, sbyte* arg1, int arg2, int arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* CreateEventA(_SECURITY_ATTRIBUTES* arg0, int arg1, int arg2, sbyte* arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileIntA(sbyte* arg0, sbyte* arg1, int arg2, sbyte* arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* OpenProcess(uint arg0, int arg1, uint arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegQueryValueExA(HKEY__* arg0, sbyte* arg1, uint* arg2, uint* arg3, byte* arg4, uint* arg5);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int EndDialog(HWND__* arg0, int arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWindowPos(HWND__* arg0, HWND__* arg1, int arg2, int arg3, int arg4, int arg5, uint arg6);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* NativeStrChr(sbyte* arg0, int arg1);

    /// <summary>
    /// Thin wrapper so callers use the CRT name. The search character is passed as an int, and the
    /// result is a pointer into _Str or null.
    /// </summary>
    internal static sbyte* strchr(sbyte* _Str, int _Ch)
    {
        return NativeStrChr(_Str, _Ch);
    }

    /// <summary>
    /// Routes the generic name to the ANSI entry point with the same arguments.
    /// </summary>
    internal static int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
    {
        return SendMessageA(hWnd, Msg, wParam, lParam);
    }

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetTickCount();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int EnumProcesses(uint* arg0, uint arg1, uint* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetEvent(void* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint WaitForSingleObject(void* arg0, uint arg1);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_RemoveDirectory(sbyte* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetCurrentProcess();

    /// <summary>
    /// Writes the flag into the byte at offset 8 of the server object; that byte is treated as a
    /// bool, so true is stored as 1.
    /// </summary>
    internal static void SetReadOnly(CAgentBaseServer* b, [MarshalAs(UnmanagedType.U1)] bool bReadOnly)
    {
        *(bool*)&((byte*)b)[8] = bReadOnly;
    }

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_CreateDirectoryRecursively(sbyte* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern ulong QSR_GetTickCount();

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern s_QS_ListNode* QSR_ListNext(s_QS_List* arg0, s_QS_ListNode* arg1);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern s_QS_ListNode* QSR_ListEnd(s_QS_List* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.exception* CopyException(std.exception* arg0, std.exception* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyException(std.exception* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetDlgItemTextA(HWND__* arg0, int arg1, sbyte* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int OpenProcessToken(void* arg0, uint arg1, void** arg2);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_CopyDirectory(sbyte* arg0, sbyte* arg1, int arg2, int arg3);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern e_QSR_RESULT QSR_InsertItemSorted(s_QS_List* arg0, void* arg1, void* arg2, sbyte* arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ioctlsocket(uint arg0, int arg1, uint* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint ntohl(uint arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint htonl(uint arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WSAGetLastError();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern ushort htons(ushort arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int Beep(uint arg0, uint arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int sendto(uint arg0, sbyte* arg1, int arg2, int arg3, sockaddr* arg4, int arg5);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int recv(uint arg0, sbyte* arg1, int arg2, int arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int bind(uint arg0, sockaddr* arg1, int arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint socket(int arg0, int arg1, int arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int* _errno();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int closesocket(uint arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void DestroyOutFile(std.basic_ofstream* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_string* StringAssign(std.basic_string* arg0, sbyte* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_ostream* WriteStream(std.basic_ostream* arg0, sbyte* arg1, int arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_ostream* FlushStream(std.basic_ostream* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_ostream* SeekStream(std.basic_ostream* arg0, int arg1, int arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.fpos* TellStream(std.basic_ostream* arg0, std.fpos* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_ofstream* ConstructOutFile(std.basic_ofstream* arg0, int arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void OpenOutFile(std.basic_ofstream* arg0, sbyte* arg1, int arg2, int arg3);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void CloseOutFile(std.basic_ofstream* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void OutputDebugStringA(sbyte* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void GetLocalTime(_SYSTEMTIME* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _splitpath(sbyte* arg0, sbyte* arg1, sbyte* arg2, sbyte* arg3, sbyte* arg4);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DebugInitializeOnce(sbyte* arg0, sbyte* arg1, sbyte* arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetModuleFileNameA(HINSTANCE__* arg0, sbyte* arg1, uint arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WritePrivateProfileStringA(sbyte* arg0, sbyte* arg1, sbyte* arg2, sbyte* arg3);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DebugTerminateOnce();

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetCurrentDirectoryA(sbyte* arg0);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int QSR_DoesDirectoryExist(sbyte* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _makepath(sbyte* arg0, sbyte* arg1, sbyte* arg2, sbyte* arg3, sbyte* arg4);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* _itoa(int arg0, sbyte* arg1, int arg2);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetServiceStatus(SERVICE_STATUS_HANDLE__* arg0, _SERVICE_STATUS* arg1);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int StartServiceCtrlDispatcherA(_SERVICE_TABLE_ENTRYA* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_string* StringConstruct(std.basic_string* arg0);

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_string* StringAssign(std.basic_string* arg0, std.basic_string* arg1);

    /// <summary>
    /// The running flag is the byte at offset 20; ResetUpgradeState clears it together with the
    /// data pointer at offset 16.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsUpgradeRunning(CUpgradeServer* b)
    {
        return ((byte*)b)[20] != 0;
    }

    /// <summary>
    /// Reads the 4-byte slot at offset 16 and returns it as a char pointer. ResetUpgradeState frees
    /// this buffer with DeleteArray and then zeroes the slot, so a null result means no data is
    /// held.
    /// </summary>
    internal static sbyte* GetUpgradeData(CUpgradeServer* b)
    {
        return (sbyte*)*(int*)&((byte*)b)[16];
    }

    /// <summary>
    /// The tick is a 64-bit value at offset 24. SetUpgradeTick writes the same slot, and its bits
    /// pass unchanged through the signed cast in both directions.
    /// </summary>
    internal static ulong GetUpgradeTick(CUpgradeServer* b)
    {
        return (ulong)*(long*)&((byte*)b)[24];
    }

    /// <summary>
    /// Stores the full 64 bits, so tick values above the signed range come back intact through
    /// GetUpgradeTick.
    /// </summary>
    internal static void SetUpgradeTick(CUpgradeServer* b, ulong tickCount)
    {
        *(long*)&((byte*)b)[24] = (long)tickCount;
    }

    /// <summary>
    /// Assignment returns the target without copying anything from c; AssignNativeBlockA behaves
    /// the same way.
    /// </summary>
    [SpecialName]
    internal static std._Container_base_aux* ContainerAssign(std._Container_base_aux* b, std._Container_base_aux* c)
    {
        return b;
    }

    /// <summary>
    /// Both exception kinds keep their message as a string object 12 bytes into the object, and
    /// StringCStr returns its character data. That pointer belongs to the exception and lasts only
    /// as long as the exception does.
    /// </summary>
    internal static sbyte* LogicErrorWhat(std.logic_error* b)
    {
        return StringCStr((std.basic_string*)&((byte*)b)[12]);
    }

    internal static sbyte* RuntimeErrorWhat(std.runtime_error* b)
    {
        return StringCStr((std.basic_string*)&((byte*)b)[12]);
    }

    /// <summary>
    /// CVersion is three 4-byte fields in order: major at 0, minor at 4, build at 8. GetMajor,
    /// GetMinor, GetBuild, PackVersion and CopyVersion all rely on this layout.
    /// </summary>
    internal static CVersion* ResetVersion(CVersion* b)
    {
        *(int*)b = 0;
        *(int*)&((byte*)b)[4] = 0;
        *(int*)&((byte*)b)[8] = 0;
        return b;
    }

    /// <summary>
    /// Unlike SetMajorMinor, this also clears the build field, so the result packs to major and
    /// minor only.
    /// </summary>
    internal static CVersion* SetVersion(CVersion* b, uint major, uint minor)
    {
        *(int*)b = (int)major;
        *(int*)&((byte*)b)[4] = (int)minor;
        *(int*)&((byte*)b)[8] = 0;
        return b;
    }

    /// <summary>
    /// Returns an address inside the object at offset 16, not a copy, so writes through it change
    /// the server object.
    /// </summary>
    internal static sbyte* GetSetupBuffer(CSetupServer* b)
    {
        return (sbyte*)&((byte*)b)[16];
    }

    /// <summary>
    /// Empty service callbacks: start and stop notifications are accepted and do nothing here.
    /// </summary>
    internal static void OnServiceStart(CNTService.Interface* b)
    {
    }

    internal static void OnServiceStop(CNTService.Interface* b)
    {
    }

    internal static CVNAgent* GetVNAgentInstance()
    {
        if (agentInstance == null)
        {
            CVNAgent* ptr = (CVNAgent*)@new(600u);
            bool constructed = false;
            CVNAgent* result;
            try
            {
                if (ptr != null)
                {
                    result = ConstructAgent(ptr);
                }
                else
                {
                    result = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(ptr);
                }
            }
            agentInstance = result;
        }
        return agentInstance;
    }

    /// <summary>
    /// A null service is ignored. Otherwise the agent stores the service pointer in its 4-byte slot
    /// at offset 44 and registers itself as the service's interface, which SetServiceInterface
    /// writes at offset 28 of the service. The cast treats the agent object itself as a
    /// CNTService.Interface.
    /// </summary>
    internal static void AttachService(CVNAgent* b, CNTService* pService)
    {
        if (pService != null)
        {
            *(int*)&((byte*)b)[44] = (int)pService;
            SetServiceInterface(pService, (CNTService.Interface*)b);
        }
    }

    /// <summary>
    /// The logger's leading member is a string, set from the function name by ConstructLogger, so
    /// destroying that string is the only teardown done here.
    /// </summary>
    internal static void DestroyLogger(CLogger* b)
    {
        StringDestroy((std.basic_string*)b);
    }

    /// <summary>
    /// Follows the pointer stored at offset 32 of the agent and reads the zero-terminated path 16
    /// bytes into that object. An empty path (first byte 0) returns false and leaves
    /// szValnebexFullPath untouched; otherwise strcpy_s copies it with a 256-byte destination limit
    /// and the method returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryGetValnebexFullPath(CVNAgent* b, sbyte* szValnebexFullPath)
    {
        sbyte* ptr = (sbyte*)(*(int*)&((byte*)b)[32] + 16);
        if (*ptr != 0)
        {
            strcpy_s(szValnebexFullPath, 256u, ptr);
            return true;
        }
        return false;
    }

    /// <summary>
    /// EnableFlag and DisableFlag write 1 and 0 to the same byte at offset 49 of the agent.
    /// </summary>
    internal static void EnableFlag(CVNAgent* b)
    {
        *(sbyte*)&((byte*)b)[49] = 1;
    }

    internal static void DisableFlag(CVNAgent* b)
    {
        *(sbyte*)&((byte*)b)[49] = 0;
    }

    /// <summary>
    /// The item's version sits 28 bytes into the item. Passing the key first reverses the sign an
    /// item-first comparison would give: for item 2.0 and key 1.0, CompareVersions(1.0, 2.0) gives
    /// -1, where comparing the item against the key would give 1.
    /// </summary>
    internal static int CompareVersionsDescending(void* pItem, void* pKey)
    {
        return CompareVersions((CVersion*)pKey, (CVersion*)&((byte*)pItem)[28]);
    }

    /// <summary>
    /// Matches a callback shape of (item, context), and the context is ignored. A null item is
    /// skipped; otherwise the item's leading string is destroyed and its memory is freed with
    /// delete.
    /// </summary>
    internal static void DestroyNameAndVersion(void* pItem, void* ContextValue)
    {
        if (pItem != null)
        {
            StringDestroy((std.basic_string*)pItem);
            delete(pItem);
        }
    }

    /// <summary>
    /// Bit 0 of c selects whether the memory is freed after the string member is destroyed; the
    /// object pointer is returned either way. DeleteAgent and DeleteFacNode use the same
    /// convention.
    /// </summary>
    internal static void* DeleteNameAndVersion(NameAndVersion* b, uint c)
    {
        StringDestroy((std.basic_string*)b);
        if ((c & 1) != 0)
        {
            delete(b);
        }
        return b;
    }

    internal static void DestroyNameAndVersionFields(NameAndVersion* b)
    {
        StringDestroy((std.basic_string*)b);
    }

    /// <summary>
    /// The agent's version is a CVersion at offset 16, and the result is its packed form from
    /// PackVersion; for example, 1.2.3 becomes 0x01020300.
    /// </summary>
    internal static uint GetAgentVersion(CVNAgent* b)
    {
        return PackVersion((CVersion*)&((byte*)b)[16]);
    }

    /// <summary>
    /// Adds up len/4 whole 32-bit words with unsigned wraparound, leaving out any trailing bytes
    /// when len is not a multiple of 4. Words are summed in pairs into two accumulators, and an odd
    /// last word is added as a tail. Example: len 12 gives count 3, so one loop pass covers words 0
    /// and 1 and word 2 becomes the tail. For count 1 the loop is skipped and the single word is
    /// the tail; for count 0 the result is 0.
    /// </summary>
    internal static uint ComputeChecksum32(CControlServer* b, void* vp, uint len)
    {
        uint* words = (uint*)vp;
        uint count = len >> 2;
        uint sumEven = 0u;
        uint sumOdd = 0u;
        uint tail = 0u;
        uint summed = 0u;
        // The signed cast keeps counts of 0 and 1 out of the pair loop, where count - 2 would
        // otherwise wrap around as an unsigned value.
        if ((int)count >= 2)
        {
            // Number of loop passes: for count 5, ((5-2)>>1)+1 = 2 passes cover words 0 to 3, and
            // summed = 4 records how many words the loop consumed.
            uint pairs = (count - 2u >> 1) + 1u;
            summed = pairs << 1;
            do
            {
                sumEven += words[0];
                sumOdd += words[1];
                words += 2;
                pairs--;
            }
            while (pairs > 0u);
        }
        if (summed < count)
        {
            tail = *words;
        }
        return sumOdd + sumEven + tail;
    }

    /// <summary>
    /// Stores the two's-complement negation of the sum, so adding the stored value to the same sum
    /// gives 0 modulo 2^32; for example, a sum of 5 stores 0xFFFFFFFB.
    /// </summary>
    internal static void StoreNegatedChecksum(CControlServer* b, void* vp, uint len, uint* chk)
    {
        *(int*)chk = 0;
        *(int*)chk -= (int)ComputeChecksum32(b, vp, len);
    }

    /// <summary>
    /// Builds the logger's leading string from szFuncName and returns the logger, mirroring a
    /// constructor under ThisCall.
    /// </summary>
    internal static CLogger* ConstructLogger(CLogger* b, sbyte* szFuncName)
    {
        StringConstruct((std.basic_string*)b, szFuncName);
        return b;
    }

    /// <summary>
    /// Same lazy-singleton pattern as GetVNAgentInstance, using a 140-byte block and
    /// ConstructLogFile. A throwing constructor frees the block and leaves logFileInstance null.
    /// </summary>
    internal static CLogFile* GetLogFileInstance()
    {
        if (logFileInstance == null)
        {
            CLogFile* ptr = (CLogFile*)@new(140u);
            bool constructed = false;
            CLogFile* result;
            try
            {
                if (ptr != null)
                {
                    result = ConstructLogFile(ptr);
                }
                else
                {
                    result = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(ptr);
                }
            }
            logFileInstance = result;
        }
        return logFileInstance;
    }

    /// <summary>
    /// Adds the 64-bit value at offset 8, truncated to 32 bits, to the 32-bit value at offset 0 and
    /// returns the sum as an int.
    /// </summary>
    internal static int GetStreamOffset(std.fpos* b)
    {
        return (int)*(long*)&((byte*)b)[8] + *(int*)b;
    }

    internal static int SetCurrentDirectory(sbyte* lpPathName)
    {
        return SetCurrentDirectoryA(lpPathName);
    }

    /// <summary>
    /// Writes the 4-byte slot at offset 588 of the agent; GetInstState reads the next slot, at 592.
    /// </summary>
    internal static void SetExistFlag(CVNAgent* b, int IsExist)
    {
        *(int*)&((byte*)b)[588] = IsExist;
    }

    /// <summary>
    /// Runs DestroyAgent first and frees the memory only when bit 0 of c is set, so the same
    /// routine serves both in-place destruction and delete.
    /// </summary>
    internal static void* DeleteAgent(CVNAgent* b, uint c)
    {
        DestroyAgent(b);
        if ((c & 1) != 0)
        {
            delete(b);
        }
        return b;
    }

    internal static void DestroyService(CNTService* b)
    {
        StringDestroy((std.basic_string*)b);
    }

    /// <summary>
    /// Stores the interface pointer in the 4-byte slot at offset 28 of the service; AttachService
    /// uses this to link an agent.
    /// </summary>
    internal static void SetServiceInterface(CNTService* b, CNTService.Interface* pInterface)
    {
        *(int*)&((byte*)b)[28] = (int)pInterface;
    }

    /// <summary>
    /// These two entry points take no object pointer, so they forward to NTServiceMain and
    /// NTServiceHandler on the static runningService and act on whatever that field holds when they
    /// are called.
    /// </summary>
    internal static void RunService(uint argc, sbyte** argv)
    {
        NTServiceMain(runningService, argc, argv);
    }

    internal static void HandleServiceControl(uint dwCtrlCode)
    {
        NTServiceHandler(runningService, dwCtrlCode);
    }

    /// <summary>
    /// Reads the 4-byte slot at offset 592 and casts it straight to IFUCUInstState.
    /// </summary>
    internal static IFUCUInstState GetInstState(CVNAgent* b)
    {
        return (IFUCUInstState)(*(int*)&((byte*)b)[592]);
    }

    /// <summary>
    /// Zeroes only the three 4-byte fields at offsets 32, 36 and 40; the rest of the structure
    /// keeps its contents.
    /// </summary>
    internal static CSetupServer.s_VNAPPDATA* ResetAppData(CSetupServer.s_VNAPPDATA* b)
    {
        *(int*)&((byte*)b)[32] = 0;
        *(int*)&((byte*)b)[36] = 0;
        *(int*)&((byte*)b)[40] = 0;
        return b;
    }

    /// <summary>
    /// GetSetupDwordA through GetSetupDwordE differ only in the offset handed to ReadSetupDword:
    /// 272, 288, 304, 588 and 604.
    /// </summary>
    internal static uint GetSetupDwordA(CSetupServer* b)
    {
        return ReadSetupDword(&((byte*)b)[272]);
    }

    internal static uint GetSetupDwordB(CSetupServer* b)
    {
        return ReadSetupDword(&((byte*)b)[288]);
    }

    internal static uint GetSetupDwordC(CSetupServer* b)
    {
        return ReadSetupDword(&((byte*)b)[304]);
    }

    internal static uint GetSetupDwordD(CSetupServer* b)
    {
        return ReadSetupDword(&((byte*)b)[588]);
    }

    internal static uint GetSetupDwordE(CSetupServer* b)
    {
        return ReadSetupDword(&((byte*)b)[604]);
    }

    /// <summary>
    /// The name starts at offset 326, six bytes after the start of the byte block that
    /// GetSetupBytes returns at 320, so the two views overlap.
    /// </summary>
    internal static sbyte* GetSetupName(CSetupServer* b)
    {
        return (sbyte*)&((byte*)b)[326];
    }

    internal static byte* GetSetupBytes(CSetupServer* b)
    {
        return &((byte*)b)[320];
    }

    /// <summary>
    /// Read directly as a 4-byte value at offset 584, not through ReadSetupDword like the
    /// GetSetupDword methods.
    /// </summary>
    internal static uint GetSetupFlags(CSetupServer* b)
    {
        return (uint)*(int*)&((byte*)b)[584];
    }

    /// <summary>
    /// GetSetupVersion and SetSetupVersion both address the CVersion stored inline at offset 620.
    /// </summary>
    internal static CVersion* GetSetupVersion(CSetupServer* b)
    {
        return (CVersion*)&((byte*)b)[620];
    }

    /// <summary>
    /// Chooses the version source by application type. Types 1000 and 3000 read the agent whose
    /// pointer sits at offset 12 and return its packed version; types 1 and 3001 return
    /// GetSetupClientVersion; any other value returns 0. For example, AppType 3000 with an agent at
    /// version 2.1.0 yields 0x02010000.
    /// </summary>
    internal static uint GetAppVersion(CSetupServer* b, uint AppType)
    {
        uint result;
        switch (AppType)
        {
            case 1000u:
            case 3000u:
            {
                result = GetAgentVersion((CVNAgent*)*(int*)&((byte*)b)[12]);
                break;
            }
            case 1u:
            case 3001u:
            {
                result = GetSetupClientVersion(b);
                break;
            }
            default:
            {
                result = 0u;
                break;
            }
        }
        return result;
    }

    internal static uint GetClientVersion(CSetupServer* b)
    {
        return GetSetupClientVersion(b);
    }

    /// <summary>
    /// Uses the same agent lookup as the 1000/3000 case of GetAppVersion.
    /// </summary>
    internal static uint GetAgentAppVersion(CSetupServer* b)
    {
        return GetAgentVersion((CVNAgent*)*(int*)&((byte*)b)[12]);
    }

    internal static void SetSetupVersion(CSetupServer* b, CVersion* rVer)
    {
        CopyVersion((CVersion*)&((byte*)b)[620], rVer);
    }

    /// <summary>
    /// ANSI wrapper; the arguments and the return value pass through unchanged.
    /// </summary>
    internal static uint GetTempFileName(sbyte* lpPathName, sbyte* lpPrefixString, uint uUnique, sbyte* lpTempFileName)
    {
        return GetTempFileNameA(lpPathName, lpPrefixString, uUnique, lpTempFileName);
    }

    /// <summary>
    /// Fills the consistency flags from a header made of a 164-byte fixed part followed by the
    /// payload. details[0] is set when the 4-byte value at offset 4 equals the expected constant.
    /// details[1] is set when the low byte at offset 16 is 1, 2 or 3. details[4] and details[5] are
    /// written only when the byte at offset 17 is 1 to 3; otherwise they keep whatever the caller
    /// put there.
    /// </summary>
    internal static void CheckUpgradeFileConsistency(IF2UpgHdr* pFileInfo, uint nFileSize, CUpgradeFileManager.ConsistencyDetails* pDetails)
    {
        byte* header = (byte*)pFileInfo;
        byte* details = (byte*)pDetails;
        details[0] = (byte)((*(int*)&header[4] == 1409134112) ? 1 : 0);
        // details[2] needs the payload length at offset 156 plus 164 to equal nFileSize exactly;
        // for example, length 100 with nFileSize 264 sets it. The next line's details[3] tests the
        // length bound before its &&, so ComputeChecksum only runs when the payload fits, and it
        // compares the result with the value at offset 160.
        details[2] = (byte)((*(int*)&header[156] + 164 == (int)nFileSize) ? 1 : 0);
        *(bool*)&details[3] = (uint)*(int*)&header[156] <= nFileSize - 164u && (int)ComputeChecksum(header + 164, (uint)*(int*)&header[156]) == *(int*)&header[160];
        // Subtracting 1 and comparing as unsigned accepts exactly 1 to 3: a value of 0 becomes
        // 0xFFFFFFFF and fails, and 4 becomes 3 and also fails.
        if ((uint)((*(int*)&header[16] & 0xFF) - 1) <= 2u)
        {
            details[1] = 1;
        }
        else
        {
            details[1] = 0;
        }
        if ((uint)(header[17] - 1) <= 2u)
        {
            *(bool*)&details[4] = IsValidUpgType((IF2UpgType)(*(int*)&header[20]));
            *(bool*)&details[5] = IsValidComponent((IF2Comp)(*(int*)&header[24]));
        }
    }

    /// <summary>
    /// The header is released through DeleteArray, the array counterpart of delete.
    /// </summary>
    internal static void ReleaseUpgradeHeader(IF2UpgHdr* pFileInfo)
    {
        DeleteArray(pFileInfo);
    }

    /// <summary>
    /// Computes the same word sum as ComputeChecksum32, but returns 0 unless len is a positive
    /// multiple of 4. For example, len 6 or len 0 gives 0, while len 8 sums words 0 and 1.
    /// </summary>
    internal static uint ComputeChecksum(void* vp, uint len)
    {
        if ((len & 3) == 0 && len >= 4)
        {
            uint* words = (uint*)vp;
            uint count = len >> 2;
            uint sumEven = 0u;
            uint sumOdd = 0u;
            uint tail = 0u;
            uint summed = 0u;
            if ((int)count >= 2)
            {
                uint pairs = (count - 2u >> 1) + 1u;
                summed = pairs << 1;
                do
                {
                    sumEven += words[0];
                    sumOdd += words[1];
                    words += 2;
                    pairs--;
                }
                while (pairs > 0u);
            }
            if (summed < count)
            {
                tail = *words;
            }
            return sumOdd + sumEven + tail;
        }
        return 0;
    }

    /// <summary>
    /// Uses the same negation scheme as StoreNegatedChecksum but over ComputeChecksum, so an
    /// unaligned length stores 0.
    /// </summary>
    internal static void StoreChecksum(void* vp, uint len, uint* chk)
    {
        *(int*)chk = 0;
        *(int*)chk -= (int)ComputeChecksum(vp, len);
    }

    /// <summary>
    /// Accepts 3000, 3001 and 3002 inclusive; CheckUpgradeFileConsistency uses it for details[4].
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsValidUpgType(IF2UpgType eType)
    {
        return (int)eType >= 3000 && (int)eType <= 3002;
    }

    /// <summary>
    /// Accepts 0, 1 and 2; CheckUpgradeFileConsistency uses it for details[5].
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsValidComponent(IF2Comp eType)
    {
        return (int)eType >= 0 && (int)eType <= 2;
    }

    /// <summary>
    /// Returns 1 when the key matches the hardware value byte by byte from the low end, and a zero
    /// byte in the key ends the comparison as a match. Either argument being 0 returns 0, and the
    /// lowest bytes must always be equal. Example: key 0x00003412 against hw 0x99883412 matches
    /// 0x12 and 0x34, then the key's next byte is 0, so the result is 1 even though hw has 0x88
    /// there. Key 0x00353412 against the same hw fails at 0x35 versus 0x88.
    /// </summary>
    internal static uint CompareHardwareKey(uint key, uint hw)
    {
        if (key != 0 && hw != 0)
        {
            if (((key ^ hw) & 255u) != 0)
            {
                return 0u;
            }
            uint matched = 0u;
            // At most three more bytes are compared after the low byte, which covers all four
            // bytes of the 32-bit values.
            do
            {
                key >>= 8;
                hw >>= 8;
                uint part = key & 255u;
                if (part == 0)
                {
                    return 1u;
                }
                if (part != (hw & 255u))
                {
                    return 0u;
                }
                matched += 1u;
            }
            while (matched < 3u);
            return 1u;
        }
        return 0u;
    }

    /// <summary>
    /// Reads the sentry's ok flag from the byte at offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSentryOk(std.basic_ostream.sentry* b)
    {
        return ((byte*)b)[4] != 0;
    }

    /// <summary>
    /// Reads the byte at offset 21, next to the running flag at 20; ResetUpgradeState leaves this
    /// byte unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsUpgradeFlagSet(CUpgradeServer* b)
    {
        return ((byte*)b)[21] != 0;
    }

    /// <summary>
    /// Frees the data buffer at offset 16 when one is present, then zeroes the pointer and the
    /// running flag at offset 20. Afterwards GetUpgradeData returns null and IsUpgradeRunning
    /// returns false. The tick at 24 and the byte at 21 are not touched.
    /// </summary>
    internal static void ResetUpgradeState(CUpgradeServer* b)
    {
        uint data = (uint)*(int*)&((byte*)b)[16];
        if (data != 0)
        {
            DeleteArray((void*)data);
        }
        *(int*)&((byte*)b)[16] = 0;
        *(sbyte*)&((byte*)b)[20] = 0;
    }

    /// <summary>
    /// Keeps calling send until bufLen bytes have gone out, advancing the pointer by what each call
    /// accepted. A length of 0 or less returns true without calling send.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SendAll(uint s, sbyte* buf, int bufLen)
    {
        int num = bufLen;
        sbyte* ptr = buf;
        if (bufLen > 0)
        {
            do
            {
                int num2 = send(s, ptr, num, 0);
                // A failed send is retried only for the one error code compared here, after a 10
                // ms sleep; treating the result as 0 bytes sent leaves the counters unchanged for
                // the next attempt. Any other error returns false, and part of the buffer may
                // already have been sent.
                if (num2 == -1)
                {
                    if (WSAGetLastError() != 10035)
                    {
                        return false;
                    }
                    Sleep(10u);
                    num2 = 0;
                }
                num -= num2;
                ptr += num2;
            }
            while (num > 0);
        }
        return true;
    }

    /// <summary>
    /// Reads until bufLen bytes have arrived, in as many recv calls as needed; bytes already
    /// received stay in buf if it gives up.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ReceiveAll(uint s, sbyte* buf, int bufLen)
    {
        int num2 = bufLen;
        sbyte* ptr = buf;
        if (bufLen > 0)
        {
            do
            {
                int num = recv(s, ptr, num2, 0);
                // A return of 0 means the peer closed the connection before the full count
                // arrived, and that counts as failure.
                if (num == 0)
                {
                    return false;
                }
                // Negative results follow the same rule as SendAll: only the one error code
                // compared here sleeps 10 ms and retries, and any other code returns false.
                if (num < 0)
                {
                    if (WSAGetLastError() != 10035)
                    {
                        return false;
                    }
                    Sleep(10u);
                }
                else
                {
                    num2 -= num;
                    ptr += num;
                }
            }
            while (num2 > 0);
        }
        return true;
    }

    internal static uint GetMajor(CVersion* b)
    {
        return (uint)*(int*)b;
    }

    internal static uint GetMinor(CVersion* b)
    {
        return (uint)*(int*)&((byte*)b)[4];
    }

    internal static uint GetBuild(CVersion* b)
    {
        return (uint)*(int*)&((byte*)b)[8];
    }

    /// <summary>
    /// Leaves the build field as it was, unlike SetVersion.
    /// </summary>
    internal static void SetMajorMinor(CVersion* b, uint major, uint minor)
    {
        *(int*)b = (int)major;
        *(int*)&((byte*)b)[4] = (int)minor;
    }

    /// <summary>
    /// Reverses PackVersion: the top byte becomes major, the next byte minor and the next build,
    /// and the low byte is dropped. Example: 0x01020300 gives 1.2.3.
    /// </summary>
    internal static void SetFromPacked(CVersion* b, uint nVersion)
    {
        *(int*)b = (int)(nVersion >> 24);
        *(int*)&((byte*)b)[4] = (int)(nVersion >> 16 & 255u);
        *(int*)&((byte*)b)[8] = (int)(nVersion >> 8 & 255u);
    }

    /// <summary>
    /// Copies all three fields, build included, and returns the target for chaining.
    /// </summary>
    internal static CVersion* CopyVersion(CVersion* b, CVersion* that)
    {
        *(int*)b = *(int*)that;
        *(int*)&((byte*)b)[4] = *(int*)&((byte*)that)[4];
        *(int*)&((byte*)b)[8] = *(int*)&((byte*)that)[8];
        return b;
    }

    /// <summary>
    /// Checks only major and minor, so a version such as 0.0.5 still counts as empty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsEmptyVersion(CVersion* b)
    {
        return *(int*)b == 0 && *(int*)&((byte*)b)[4] == 0;
    }

    /// <summary>
    /// Packs the three fields into 0xMMmmbb00 with the low byte 0; for example, 1.2.3 gives
    /// 0x01020300. A field above 255 spills into the byte above it, so ordering by the packed value
    /// matches version order only while every field fits in one byte.
    /// </summary>
    internal static uint PackVersion(CVersion* b)
    {
        return (uint)(((*(int*)b << 8 | *(int*)&((byte*)b)[4]) << 8 | *(int*)&((byte*)b)[8]) << 8);
    }

    /// <summary>
    /// Compares the packed forms as unsigned numbers and returns -1, 0 or 1. Build counts too, so
    /// 1.2.3 against 1.3.0 compares 0x01020300 with 0x01030000 and gives -1.
    /// </summary>
    internal static int CompareVersions(CVersion* b, CVersion* other)
    {
        uint mine = PackVersion(b);
        uint theirs = PackVersion(other);
        if (mine == theirs)
        {
            return 0;
        }
        // Starts at -1 and flips to 1 when this version is the larger one.
        int num4 = -1;
        if (mine >= theirs)
        {
            num4 = -num4;
        }
        return num4;
    }

    /// <summary>
    /// The progress, start, stop, per-file and result hooks for CZLib, from here through
    /// OnExtractResult, have empty bodies; calling them has no effect.
    /// </summary>
    internal static void OnCompressProgress(CZLib* b, int percent)
    {
    }

    internal static void OnExtractProgress(CZLib* b, int percent)
    {
    }

    internal static void OnCompressStart(CZLib* b)
    {
    }

    internal static void OnExtractStart(CZLib* b)
    {
    }

    internal static void OnCompressStop(CZLib* b)
    {
    }

    internal static void OnExtractStop(CZLib* b)
    {
    }

    internal static void OnFileCompressed(CZLib* b, sbyte* szFileName)
    {
    }

    internal static void OnFileExtracted(CZLib* b, sbyte* szFileName)
    {
    }

    internal static void OnFileSkipped(CZLib* b, sbyte* szFileName)
    {
    }

    internal static void OnCompressResult(CZLib* b, int nResult)
    {
    }

    internal static void OnExtractResult(CZLib* b, int nResult)
    {
    }

    /// <summary>
    /// Copies the string byte by byte, terminator included, into the buffer at offset 8272; a null
    /// argument leaves the buffer as it was. The output path buffer begins 260 bytes later, at
    /// 8532.
    /// </summary>
    internal static void SetInputPath(CZLibArchive* b, sbyte* szInputPath)
    {
        if (szInputPath != null)
        {
            sbyte* src = szInputPath;
            sbyte* dst = (sbyte*)b + 8272;
            sbyte b2;
            do
            {
                b2 = *src;
                *dst = b2;
                src++;
                dst++;
            }
            while (b2 != 0);
        }
    }

    /// <summary>
    /// Performs the same copy as SetInputPath into the buffer at offset 8532; the buffer read by
    /// AppendFullPath begins 260 bytes later, at 8792.
    /// </summary>
    internal static void SetOutputPath(CZLibArchive* b, sbyte* szOutputPath)
    {
        if (szOutputPath != null)
        {
            sbyte* src = szOutputPath;
            sbyte* dst = (sbyte*)b + 8532;
            sbyte b2;
            do
            {
                b2 = *src;
                *dst = b2;
                src++;
                dst++;
            }
            while (b2 != 0);
        }
    }

    /// <summary>
    /// Measures the zero-terminated string stored at offset 8792 and returns szFullPath advanced
    /// past that many characters, without comparing the two prefixes. Example: a stored "C:\data\"
    /// (8 characters) and szFullPath "C:\data\a\b.txt" return a pointer to "a\b.txt". A null
    /// szFullPath returns null.
    /// </summary>
    internal static sbyte* AppendFullPath(CZLibArchive* b, sbyte* szFullPath)
    {
        if (szFullPath == null)
        {
            return null;
        }
        sbyte* ptr = (sbyte*)b + 8792;
        sbyte* ptr2 = ptr;
        while (*ptr2 != 0)
        {
            ptr2++;
        }
        return szFullPath + (ptr2 - ptr);
    }

    /// <summary>
    /// Thread entry point: a null argument skips the work, and _endthread is called in every case,
    /// so the thread ends here rather than returning.
    /// </summary>
    internal static void CompressThreadProc(void* pZLib)
    {
        if (pZLib != null)
        {
            CompressArchive((CZLibArchive*)pZLib);
        }
        _endthread();
    }

    internal static void ExtractThreadProc(void* pZLib)
    {
        if (pZLib != null)
        {
            ExtractArchive((CZLibArchive*)pZLib);
        }
        _endthread();
    }

    /// <summary>
    /// Computes percentage done from the processed count at offset 12 and the total at offset 72; a
    /// total of 0 reports 100. Above 10,000,000 the total is divided by 100 first, so the processed
    /// count is never multiplied by 100 past 32 bits: total 20,000,000 and done 5,000,000 give
    /// 5,000,000 / 200,000 = 25. Smaller totals use done * 100 / total; for example, 100 * 100 /
    /// 400 = 25.
    /// </summary>
    internal static int GetProgressPercent(CZLib* b)
    {
        int num = *(int*)&((byte*)b)[72];
        if (num == 0)
        {
            return 100;
        }
        if (num > 10000000)
        {
            return (int)((uint)*(int*)&((byte*)b)[12] / (uint)(num / 100));
        }
        return (int)((uint)(*(int*)&((byte*)b)[12] * 100) / (uint)num);
    }

    /// <summary>
    /// Refills only when the available count at offset 8 is 0. It points the next-input pointer at
    /// offset 4 to the 4096-byte buffer starting at offset 80 and lets fread fill it from the file
    /// at offset 64. The return value is the available count, which is 0 at end of file or on a
    /// read error.
    /// </summary>
    internal static int FillInputBuffer(CZLib* b)
    {
        if (*(int*)&((byte*)b)[8] == 0)
        {
            byte* ptr = (byte*)b + 80;
            *(int*)&((byte*)b)[4] = (int)ptr;
            *(int*)&((byte*)b)[8] = (int)fread(ptr, 1u, 4096u, (_iobuf*)*(int*)&((byte*)b)[64]);
        }
        return *(int*)&((byte*)b)[8];
    }

    /// <summary>
    /// The pending output is 4096 minus the free space at offset 20, and the output buffer at
    /// offset 4176 sits right after the input buffer (80 + 4096). Example: 1000 bytes free means
    /// 3096 are written. A short fwrite sets offset 76 to -1 and returns 0. On success the output
    /// pointer at 16 and the free count at 20 are reset to an empty buffer, and the written count
    /// is returned.
    /// </summary>
    internal static int FlushOutputBuffer(CZLib* b)
    {
        uint num = (uint)(4096 - *(int*)&((byte*)b)[20]);
        if (num != 0)
        {
            byte* ptr = (byte*)b + 4176;
            if (fwrite(ptr, 1u, num, (_iobuf*)*(int*)&((byte*)b)[68]) != num)
            {
                *(int*)&((byte*)b)[76] = -1;
                return 0;
            }
            *(int*)&((byte*)b)[16] = (int)ptr;
            *(int*)&((byte*)b)[20] = 4096;
        }
        return (int)num;
    }

    [SpecialName]
    internal static NativeBlockA* AssignNativeBlockA(NativeBlockA* b, NativeBlockA* c)
    {
        return b;
    }

    /// <summary>
    /// Delegates to deflateInit2_ with zlib's deflated method, a 15-bit window, memory level 8 and
    /// the default strategy.
    /// </summary>
    internal static int deflateInit_(old_z_stream_s* strm, int level, sbyte* version, int stream_size)
    {
        return deflateInit2_(strm, level, 8, 15, 8, 0, version, stream_size);
    }

    /// <summary>
    /// Returns -2 unless the stream, its state at offset 28 and both allocator slots at 32 and 36
    /// are non-null. Otherwise it zeroes the byte totals at 8 and 20 and the slot at 24. It sets
    /// offset 44 to 2 and the Adler value at 48 to 1, and empties the pending output. Finally it
    /// reinitialises the tree and match state with _tr_init and lm_init and returns 0.
    /// </summary>
    internal static int deflateReset(old_z_stream_s* strm)
    {
        if (strm != null)
        {
            uint state = (uint)*(int*)&((byte*)strm)[28];
            if (state != 0 && *(int*)&((byte*)strm)[32] != 0 && *(int*)&((byte*)strm)[36] != 0)
            {
                *(int*)&((byte*)strm)[20] = 0;
                *(int*)&((byte*)strm)[8] = 0;
                *(int*)&((byte*)strm)[24] = 0;
                *(int*)&((byte*)strm)[44] = 2;
                old_internal_state* ptr2 = (old_internal_state*)state;
                *(int*)&((byte*)ptr2)[16] = 0;
                *(int*)&((byte*)ptr2)[12] = *(int*)&((byte*)ptr2)[8];
                // A negative value here is forced to 0 before the status is picked, so the choice
                // between 42 and 113 below sees only 0 or a positive number.
                if (*(int*)&((byte*)ptr2)[20] < 0)
                {
                    *(int*)&((byte*)ptr2)[20] = 0;
                }
                int status;
                if (*(int*)&((byte*)ptr2)[20] == 0)
                {
                    status = 42;
                }
                else
                {
                    status = 113;
                }
                *(int*)&((byte*)ptr2)[4] = status;
                *(int*)&((byte*)strm)[48] = 1;
                *(int*)&((byte*)ptr2)[28] = 0;
                _tr_init(ptr2);
                lm_init(ptr2);
                return 0;
            }
        }
        return -2;
    }

    /// <summary>
    /// Walks the hash chain from cur_match through prev[], returns the longest match length found
    /// and records the best match start at offset 100. Candidates are rejected cheaply by comparing
    /// the bytes at bestLen and bestLen-1 and the first two bytes before any byte-by-byte scan.
    /// That scan runs up to 258 bytes from strStart. The walk ends on a match of at least
    /// niceMatch, when the chain drops to limit or below, or when chainLength runs out. The result
    /// never exceeds the lookahead.
    /// </summary>
    internal static int LongestMatch(old_internal_state* s, uint cur_match)
    {
        byte* st = (byte*)s;
        uint chainLength = (uint)*(int*)&st[112];
        int strStart = *(int*)&st[96];
        byte* window = (byte*)*(int*)&st[44];
        byte* scan = window + strStart;
        int bestLen = *(int*)&st[108];
        int niceMatch = *(int*)&st[132];
        uint windowSize = (uint)*(int*)&st[32];
        uint limit;
        // Only matches within windowSize - 262 bytes behind strStart are followed. For windowSize
        // 32768 and strStart 40000 the limit is 40000 - 32768 + 262 = 7494, and chain entries at
        // or below it stop the search.
        if ((uint)strStart > windowSize - 262u)
        {
            limit = (uint)strStart - windowSize + 262u;
        }
        else
        {
            limit = 0u;
        }
        ushort* prev = (ushort*)*(int*)&st[52];
        uint windowMask = (uint)*(int*)&st[40];
        byte* strEnd = window + strStart + 258;
        byte scanEnd1 = scan[bestLen - 1];
        byte scanEnd = scan[bestLen];
        // When the current best already reaches the threshold at offset 128, only a quarter of the
        // chain is searched.
        if ((uint)bestLen >= (uint)*(int*)&st[128])
        {
            chainLength >>= 2;
        }
        int lookahead = *(int*)&st[104];
        // A match cannot use bytes past the lookahead, so the early-exit target is capped at it.
        if (niceMatch > lookahead)
        {
            niceMatch = lookahead;
        }
        do
        {
            byte* match = window + cur_match;
            if (match[bestLen] == scanEnd && match[bestLen - 1] == scanEnd1 && *match == *scan)
            {
                match++;
                // The bytes at index 2 are never compared; after the pre-increments the scan
                // resumes at index 3.
                if (*match == scan[1])
                {
                    scan += 2;
                    match++;
                    do
                    {
                        scan++;
                        match++;
                    }
                    while (*scan == *match && scan < strEnd);
                    // Converts the stop position into a length: stopping at strEnd gives 258, and
                    // stopping 10 bytes before it gives 248. scan is then reset to the start for
                    // the next candidate.
                    int len = (int)(scan - strEnd) + 258;
                    scan = strEnd - 258;
                    if (len > bestLen)
                    {
                        *(int*)&st[100] = (int)cur_match;
                        bestLen = len;
                        if (len >= niceMatch)
                        {
                            break;
                        }
                        scanEnd1 = scan[len - 1];
                        scanEnd = scan[len];
                    }
                }
            }
            cur_match = prev[windowMask & cur_match];
            if (cur_match <= limit)
            {
                break;
            }
            chainLength -= 1;
        }
        while (chainLength != 0);
        if (bestLen <= lookahead)
        {
            return bestLen;
        }
        return lookahead;
    }

    /// <summary>
    /// Delegates to inflateInit2_ with a 15-bit window.
    /// </summary>
    internal static int inflateInit_(old_z_stream_s* z, sbyte* version, int stream_size)
    {
        return inflateInit2_(z, 15, version, stream_size);
    }

    /// <summary>
    /// Accepted only when the mode at the start of the state is 6; any other mode, or a null state,
    /// returns -2. The dictionary's Adler-32 must equal the value at offset 48, otherwise the
    /// result is -3. When the dictionary is at least as large as the window (1 &lt;&lt; bits, with
    /// bits at state offset 16), only its last window-1 bytes are used. Bits 15 gives 32768, so a
    /// 40000-byte dictionary skips 7233 bytes and passes 32767. The mode then becomes 7, and the
    /// Adler value resets to 1.
    /// </summary>
    internal static int inflateSetDictionary(old_z_stream_s* z, byte* dictionary, uint dictLength)
    {
        uint num = dictLength;
        very_old_internal_state* ptr = (very_old_internal_state*)*(int*)&((byte*)z)[28];
        if (ptr != null && *(int*)ptr == 6)
        {
            if ((int)adler32(1u, dictionary, dictLength) != *(int*)&((byte*)z)[48])
            {
                return -3;
            }
            *(int*)&((byte*)z)[48] = 1;
            uint num2 = 1u << *(int*)&((byte*)ptr)[16];
            if (dictLength >= num2)
            {
                num = num2 - 1;
                dictionary += dictLength - num;
            }
            inflate_set_dictionary(*(int*)&((byte*)ptr)[20], z, dictionary, num);
            *(int*)ptr = 7;
            return 0;
        }
        return -2;
    }

    /// <summary>
    /// Scans the input for the byte sequence 00 00 FF FF. It keeps how many marker bytes have
    /// matched at state offset 4, so the search resumes across calls. Consumed bytes, marker
    /// included, are removed from the input and added to the total at offset 8. A null stream or
    /// state returns -2, no input returns -5, and a partial or absent match returns -3. On a full
    /// match the stream is reset with its byte totals kept and the mode set to 7.
    /// </summary>
    internal static int inflateSync(old_z_stream_s* z)
    {
        if (z != null)
        {
            uint num3 = (uint)*(int*)&((byte*)z)[28];
            if (num3 != 0)
            {
                very_old_internal_state* ptr = (very_old_internal_state*)num3;
                if (*(int*)ptr != 13)
                {
                    *(int*)ptr = 13;
                    *(int*)&((byte*)ptr)[4] = 0;
                }
                uint num = (uint)*(int*)&((byte*)z)[4];
                if (num == 0)
                {
                    return -5;
                }
                byte* ptr2 = (byte*)*(int*)z;
                byte* ptr3 = ptr2;
                uint num2 = (uint)*(int*)&((byte*)ptr)[4];
                while (num2 < 4u)
                {
                    // The first two marker bytes are 0 and the last two are 255.
                    byte expected = (byte)(num2 >= 2 ? 255 : 0);
                    byte b = *ptr3;
                    if (b == expected)
                    {
                        num2 += 1;
                    }
                    else if (b != 0)
                    {
                        // A nonzero byte that does not fit the marker restarts the match from
                        // zero.
                        num2 = 0;
                    }
                    else
                    {
                        // A zero where 255 was expected keeps the zeros that can still start the
                        // marker: after matching 00 00 FF, a 00 leaves 4 - 3 = 1 byte matched, and
                        // after 00 00, another 00 leaves 4 - 2 = 2.
                        num2 = 4 - num2;
                    }
                    ptr3++;
                    num -= 1;
                    if (num == 0)
                    {
                        break;
                    }
                }
                *(int*)&((byte*)z)[8] = *(int*)&((byte*)z)[8] + (int)(ptr3 - ptr2);
                *(int*)z = (int)ptr3;
                *(int*)&((byte*)z)[4] = (int)num;
                *(int*)&((byte*)ptr)[4] = (int)num2;
                if (num2 != 4)
                {
                    return -3;
                }
                // inflateReset clears the byte totals, so they are saved here and written back
                // after it.
                uint num6 = (uint)*(int*)&((byte*)z)[8];
                uint num7 = (uint)*(int*)&((byte*)z)[20];
                inflateReset(z);
                *(int*)&((byte*)z)[8] = (int)num6;
                *(int*)&((byte*)z)[20] = (int)num7;
                *(int*)ptr = 7;
                return 0;
            }
        }
        return -2;
    }

    /// <summary>
    /// Computes the Adler-32 of buf, continuing from adler; a null buffer returns the initial value
    /// 1. Both halves are reduced modulo 65521 after each chunk of at most 5552 bytes, the longest
    /// run for which the second sum cannot overflow 32 bits. Example: adler32(1, "a", 1) gives sum1
    /// = 1 + 97 = 98 and sum2 = 98, so 0x00620062.
    /// </summary>
    internal static uint adler32(uint adler, byte* buf, uint len)
    {
        uint sum1 = adler & 65535u;
        uint sum2 = adler >> 16;
        if (buf == null)
        {
            return 1u;
        }
        while (len > 0)
        {
            uint chunk;
            if (len < 5552)
            {
                chunk = len;
            }
            else
            {
                chunk = 5552u;
            }
            len -= chunk;
            // The inner loop handles 16 bytes per pass; the remainder under 16 is done one byte at
            // a time below.
            while (chunk >= 16u)
            {
                for (int i = 0; i < 16; i++)
                {
                    sum1 += buf[i];
                    sum2 += sum1;
                }
                buf += 16;
                chunk -= 16u;
            }
            while (chunk != 0)
            {
                sum1 += *buf;
                buf++;
                sum2 += sum1;
                chunk--;
            }
            sum1 %= 65521u;
            sum2 %= 65521u;
        }
        return (sum2 << 16) | sum1;
    }

    /// <summary>
    /// Clears the frequency counts of the 286, 30 and 19 four-byte entries starting at offsets 136,
    /// 2428 and 2672. It then gives index 256 of the first table, at offset 136 + 256 * 4 = 1160, a
    /// count of 1, and zeroes four counters near the end of the state.
    /// </summary>
    internal static void InitBlockTrees(old_internal_state* s)
    {
        byte* st = (byte*)s;
        for (int n = 0; n < 286; n++)
        {
            *(short*)(st + 136 + n * 4) = 0;
        }
        for (int n = 0; n < 30; n++)
        {
            *(short*)(st + 2428 + n * 4) = 0;
        }
        for (int n = 0; n < 19; n++)
        {
            *(short*)(st + 2672 + n * 4) = 0;
        }
        *(short*)(st + 1160) = 1;
        *(int*)(st + 5792) = 0;
        *(int*)(st + 5788) = 0;
        *(int*)(st + 5800) = 0;
        *(int*)(st + 5780) = 0;
    }

    /// <summary>
    /// Sift-down for a 1-based heap of node indices stored at offset 2896, with the heap length at
    /// offset 5188. At each level it picks the smaller of the two children by frequency; on a tie
    /// it picks the right child when that child's depth byte (offset 5196 plus the node index) is
    /// not greater. v stops once it is smaller than that child, or equal with a depth no greater.
    /// Each moved child shifts up one level, and v lands in the last vacated slot.
    /// </summary>
    internal static void PqDownHeap(old_internal_state* s, ct_data_s* tree, int k)
    {
        byte* st = (byte*)s;
        byte* nodes = (byte*)tree;
        int v = *(int*)(st + 2896 + k * 4);
        int j = k << 1;
        int heapLen = *(int*)(st + 5188);
        if (j <= heapLen)
        {
            ushort* vFreq = (ushort*)(nodes + v * 4);
            do
            {
                if (j < heapLen)
                {
                    // The right child of heap slot j is slot j+1, at 2896 + (j+1) * 4 = 2900 + j *
                    // 4.
                    int right = *(int*)(st + 2900 + j * 4);
                    int left = *(int*)(st + 2896 + j * 4);
                    ushort rightFreq = *(ushort*)(nodes + right * 4);
                    ushort leftFreq = *(ushort*)(nodes + left * 4);
                    if (rightFreq < leftFreq || rightFreq == leftFreq && st[5196 + right] <= st[5196 + left])
                    {
                        j++;
                    }
                }
                int child = *(int*)(st + 2896 + j * 4);
                ushort freq = *vFreq;
                ushort childFreq = *(ushort*)(nodes + child * 4);
                if (freq < childFreq || freq == childFreq && st[5196 + v] <= st[5196 + child])
                {
                    break;
                }
                *(int*)(st + 2896 + k * 4) = child;
                k = j;
                j <<= 1;
                heapLen = *(int*)(st + 5188);
            }
            while (j <= heapLen);
        }
        *(int*)(st + 2896 + k * 4) = v;
    }

    /// <summary>
    /// Counts how the code lengths in tree would be run-length coded, adding to the frequency table
    /// at offset 2672. A run shorter than minCount adds its count to its length's own entry. A
    /// longer run of a nonzero length adds one to the entry at 2736 (index 16), plus one to the
    /// length itself when it differs from the previous run. Zero runs of up to 10 add to 2740
    /// (index 17) and longer ones to 2744 (index 18). Example: two 4s followed by a 6 add 2 to
    /// length 4's count.
    /// </summary>
    internal static void ScanTree(old_internal_state* s, ct_data_s* tree, int max_code)
    {
        byte* st = (byte*)s;
        int prevLen = -1;
        int nextLen = *(ushort*)((byte*)tree + 2);
        int count = 0;
        int maxCount = 7;
        int minCount = 4;
        // A leading zero length allows runs of up to 138. After this choice, 0xFFFF is written as
        // the length just past max_code, so the final run always ends on a mismatch.
        if (nextLen == 0)
        {
            maxCount = 138;
            minCount = 3;
        }
        *(ushort*)((byte*)tree + max_code * 4 + 6) = ushort.MaxValue;
        if (0 <= max_code)
        {
            ushort* lenPtr = (ushort*)((byte*)tree + 6);
            int remaining = max_code + 1;
            do
            {
                int curLen = nextLen;
                nextLen = *lenPtr;
                count++;
                if (count >= maxCount || curLen != nextLen)
                {
                    if (count < minCount)
                    {
                        *(ushort*)(st + curLen * 4 + 2672) = (ushort)(*(ushort*)(st + curLen * 4 + 2672) + count);
                    }
                    else if (curLen != 0)
                    {
                        if (curLen != prevLen)
                        {
                            *(ushort*)(st + curLen * 4 + 2672) = (ushort)(*(ushort*)(st + curLen * 4 + 2672) + 1);
                        }
                        *(ushort*)(st + 2736) = (ushort)(*(ushort*)(st + 2736) + 1);
                    }
                    else if (count <= 10)
                    {
                        *(ushort*)(st + 2740) = (ushort)(*(ushort*)(st + 2740) + 1);
                    }
                    else
                    {
                        *(ushort*)(st + 2744) = (ushort)(*(ushort*)(st + 2744) + 1);
                    }
                    count = 0;
                    prevLen = curLen;
                    // Limits for the next run: zeros may run to 138 with a minimum of 3, a
                    // repeated nonzero length to 6 with a minimum of 3, and anything else to 7
                    // with a minimum of 4.
                    if (nextLen == 0)
                    {
                        maxCount = 138;
                        minCount = 3;
                    }
                    else if (curLen == nextLen)
                    {
                        maxCount = 6;
                        minCount = 3;
                    }
                    else
                    {
                        maxCount = 7;
                        minCount = 4;
                    }
                }
                lenPtr += 2;
                remaining--;
            }
            while ((uint)remaining > 0u);
        }
    }

    /// <summary>
    /// Classifies the block from the literal frequencies: counts for bytes 0-6 and 128-255 are
    /// treated as binary, and counts for 7-127 as text. The byte at offset 24 becomes 1 when the
    /// binary count is at most a quarter of the text count. For example, 1000 text and 250 binary
    /// gives 1, while 251 binary gives 0.
    /// </summary>
    internal static void DetectTextData(old_internal_state* s)
    {
        byte* st = (byte*)s;
        uint binFreq = 0u;
        uint asciiFreq = 0u;
        for (int n = 0; n < 7; n++)
        {
            binFreq += *(ushort*)(st + 136 + n * 4);
        }
        for (int n = 7; n < 128; n++)
        {
            asciiFreq += *(ushort*)(st + 136 + n * 4);
        }
        for (int n = 128; n < 256; n++)
        {
            binFreq += *(ushort*)(st + 136 + n * 4);
        }
        st[24] = (byte)((binFreq <= asciiFreq >> 2) ? 1 : 0);
    }

    /// <summary>
    /// Reverses the low len bits of code; for example, code 0b110 with len 3 gives 0b011. Each pass
    /// shifts the result left after adding a bit, which leaves one extra shift at the end for the
    /// final &gt;&gt; 1 to remove. A len of 0 or less still runs one pass.
    /// </summary>
    internal static uint ReverseBits(uint code, int len)
    {
        uint num2 = 0u;
        do
        {
            num2 |= code & 1;
            code >>= 1;
            num2 <<= 1;
            len--;
        }
        while (len > 0);
        return num2 >> 1;
    }

    /// <summary>
    /// ANSI wrapper; the arguments and the return value pass through unchanged.
    /// </summary>
    internal static int CreateDirectory(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        return CreateDirectoryA(lpPathName, lpSecurityAttributes);
    }

    /// <summary>
    /// Uses the 32-bit time variant of gmtime.
    /// </summary>
    internal static tm* ToGmtTime(int* _Time)
    {
        return _gmtime32(_Time);
    }

    /// <summary>
    /// These generic-text helpers map onto the multibyte _mbs functions, so the copy count is in
    /// bytes.
    /// </summary>
    internal static sbyte* _tcsncpy(sbyte* _Dst, sbyte* _Source, uint _Count)
    {
        return (sbyte*)_mbsnbcpy((byte*)_Dst, (byte*)_Source, _Count);
    }

    internal static sbyte* _tcsstr(sbyte* _s1, sbyte* _s2)
    {
        return (sbyte*)_mbsstr((byte*)_s1, (byte*)_s2);
    }

    internal static sbyte* FindSubstring(sbyte* _S, sbyte* _P)
    {
        return (sbyte*)_mbsstr((byte*)_S, (byte*)_P);
    }

    /// <summary>
    /// zlib allocator hook: opaque is ignored and calloc returns zeroed memory for items * size
    /// bytes; zcfree below releases it with free.
    /// </summary>
    internal static void* zcalloc(void* opaque, uint items, uint size)
    {
        return calloc(items, size);
    }

    internal static void zcfree(void* opaque, void* ptr)
    {
        free(ptr);
    }

    /// <summary>
    /// The first byte of the stream marks a handle-backed stream, and only those have the handle at
    /// offset 4 closed. The stream object itself is then freed with delete. A null stream returns
    /// -1; otherwise the result is 0.
    /// </summary>
    internal static int lufclose(LUFILE* stream)
    {
        if (stream == null)
        {
            return -1;
        }
        if (*(byte*)stream != 0)
        {
            CloseHandle((void*)*(int*)&((byte*)stream)[4]);
        }
        delete(stream);
        return 0;
    }

    /// <summary>
    /// Only handle-backed streams can report an error, taken from the flag at offset 8; memory
    /// streams always return 0.
    /// </summary>
    internal static int luferror(LUFILE* stream)
    {
        int result;
        if (*(byte*)stream != 0 && ((byte*)stream)[8] != 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Memory streams report the position at offset 24. Handle-backed streams report 0 when the
    /// byte at offset 1 marks them unseekable. Otherwise they report the current file position
    /// minus the starting offset at 12, so positions are relative to where the stream began.
    /// </summary>
    internal static int luftell(LUFILE* stream)
    {
        int result;
        if (*(byte*)stream == 0)
        {
            result = *(int*)&((byte*)stream)[24];
        }
        else if (((byte*)stream)[1] == 0)
        {
            result = 0;
        }
        else
        {
            result = (int)SetFilePointer((void*)*(int*)&((byte*)stream)[4], 0, null, 1u) - *(int*)&((byte*)stream)[12];
        }
        return result;
    }

    /// <summary>
    /// For handle streams, an unseekable one returns 29 and an unknown whence returns 19. Whence 0
    /// adds the starting offset at 12, so offsets stay relative to the stream's start, while 1 and
    /// 2 move relative to the current position and the file end. For memory streams, the position
    /// at offset 24 is set from the start, the current position, or the length at offset 20. Any
    /// other whence is ignored there, and 0 is returned.
    /// </summary>
    internal static int lufseek(LUFILE* stream, int offset, int whence)
    {
        int result;
        if (*(byte*)stream != 0)
        {
            if (((byte*)stream)[1] == 0)
            {
                result = 29;
            }
            else if (whence == 0)
            {
                SetFilePointer((void*)*(int*)&((byte*)stream)[4], *(int*)&((byte*)stream)[12] + offset, null, 0u);
                result = 0;
            }
            else if (whence == 1)
            {
                SetFilePointer((void*)*(int*)&((byte*)stream)[4], offset, null, 1u);
                result = 0;
            }
            else
            {
                if (whence != 2)
                {
                    result = 19;
                    return result;
                }
                SetFilePointer((void*)*(int*)&((byte*)stream)[4], offset, null, 2u);
                result = 0;
            }
        }
        else
        {
            if (whence == 0)
            {
                *(int*)&((byte*)stream)[24] = offset;
            }
            else if (whence == 1)
            {
                *(int*)&((byte*)stream)[24] = *(int*)&((byte*)stream)[24] + offset;
            }
            else if (whence == 2)
            {
                *(int*)&((byte*)stream)[24] = *(int*)&((byte*)stream)[20] + offset;
            }
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Case-insensitive compare over ASCII letters only: (byte)(b + 159) &lt;= 25 holds exactly for
    /// 97 to 122, 'a' to 'z', which are shifted down by 32 to upper case. The result is -1, 0 or 1;
    /// for example, "abc" against "ABD" compares 'C' with 'D' and gives -1. When the first string
    /// ends, the result is 0 if the second ended too and -1 otherwise.
    /// </summary>
    internal static int strcmpcasenosensitive_internal(sbyte* fileName1, sbyte* fileName2)
    {
        sbyte b2;
        while (true)
        {
            sbyte b = *fileName1;
            fileName1++;
            b2 = *fileName2;
            fileName2++;
            if ((byte)(b + 159) <= 25u)
            {
                b = (sbyte)(b - 32);
            }
            if ((byte)(b2 + 159) <= 25u)
            {
                b2 = (sbyte)(b2 - 32);
            }
            if (b == 0)
            {
                break;
            }
            if (b2 == 0)
            {
                return 1;
            }
            if (b < b2)
            {
                return -1;
            }
            if (b > b2)
            {
                return 1;
            }
        }
        int num = 0;
        if (b2 != 0)
        {
            num = ~num;
        }
        return num;
    }

    /// <summary>
    /// A sensitivity of 1 compares the raw bytes; any other value uses the case-insensitive
    /// compare. Bytes are signed here, so characters of 128 and above sort below plain ASCII.
    /// </summary>
    internal static int unzStringFileNameCompare(sbyte* fileName1, sbyte* fileName2, int iCaseSensitivity)
    {
        if (iCaseSensitivity == 1)
        {
            int index = 0;
            sbyte b = fileName1[0];
            sbyte b2 = fileName2[0];
            if (b >= b2)
            {
                do
                {
                    if (b > b2)
                    {
                        return 1;
                    }
                    // Reaching the first string's terminator while b >= b2 means both strings
                    // ended together, so the names are equal.
                    if (b == 0)
                    {
                        return 0;
                    }
                    index++;
                    b = fileName1[index];
                    b2 = fileName2[index];
                }
                while (b >= b2);
            }
            return -1;
        }
        return strcmpcasenosensitive_internal(fileName1, fileName2);
    }

    /// <summary>
    /// Locates the ZIP end-of-central-directory signature (bytes 80, 75, 5, 6) by reading backward
    /// from the file end, at most 65535 bytes back. It reads 1028 bytes at a time with a 4-byte
    /// overlap, so a signature split between two blocks is still found. It returns the file offset
    /// of the signature, or 0 when none is found or a seek or read fails.
    /// </summary>
    internal static uint unzlocal_SearchCentralDir(LUFILE* fin)
    {
        if (lufseek(fin, 0, 2) != 0)
        {
            return 0u;
        }
        uint num = (uint)luftell(fin);
        uint num2 = 65535u;
        if (65535u > num)
        {
            num2 = num;
        }
        byte* ptr = (byte*)malloc(1028u);
        if (ptr == null)
        {
            return 0u;
        }
        uint result = 0u;
        // Trace for a 3000-byte file: the first pass reads 1028 bytes from offset 1972 and the
        // second 1028 bytes from offset 948. The third reaches the 3000-byte back limit and reads
        // 1028 bytes from offset 0.
        uint num3 = 4u;
        while (num3 < num2)
        {
            uint num4 = num3 + 1024;
            if (num4 > num2)
            {
                num3 = num2;
            }
            else
            {
                num3 = num4;
            }
            uint num7 = num - num3;
            uint num8 = num - num7;
            uint num6;
            if (1028u < num8)
            {
                num6 = 1028u;
            }
            else
            {
                num6 = num8;
            }
            if (lufseek(fin, (int)num7, 0) != 0 || lufread(ptr, num6, 1u, fin) != 1u)
            {
                break;
            }
            // Each block is searched from its end toward its start, so the signature nearest the
            // end of the file is found first.
            int num9 = (int)num6 - 3;
            bool found = false;
            while (num9 > 0)
            {
                num9--;
                if (ptr[num9] == 80 && ptr[num9 + 1] == 75 && ptr[num9 + 2] == 5 && ptr[num9 + 3] == 6)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                result = (uint)num9 + num7;
                if (result != 0)
                {
                    break;
                }
            }
        }
        free(ptr);
        return result;
    }

    /// <summary>
    /// An open entry is closed first; then the underlying stream at offset 0 and the structure
    /// itself are released. A null file returns -102.
    /// </summary>
    internal static int unzClose(unz_s* file)
    {
        if (file == null)
        {
            return -102;
        }
        if (*(int*)&((byte*)file)[124] != 0)
        {
            unzCloseCurrentFile(file);
        }
        lufclose((LUFILE*)*(int*)file);
        free(file);
        return 0;
    }

    /// <summary>
    /// The high 16 bits hold the date: day in bits 0-4, month in bits 5-8 (stored 1-based, made
    /// 0-based here) and years since 1980 in bits 9-15. The low 16 bits hold the time: hours in
    /// bits 11-15, minutes in bits 5-10 and seconds in 2-second steps in bits 0-4, so a stored 21
    /// gives 42 seconds. The tm_unz fields are written as seconds, minutes, hours, day, month,
    /// year.
    /// </summary>
    internal static void unzlocal_DosDateToTmuDate(uint ulDosDate, tm_unz_s* ptm)
    {
        uint num = ulDosDate >> 16;
        int* fields = (int*)ptm;
        fields[3] = (int)(num & 31);
        fields[4] = (int)((num >> 5 & 15) - 1);
        fields[5] = (int)((num >> 9 & 127) + 1980);
        fields[2] = (int)(ulDosDate >> 11 & 31);
        fields[1] = (int)(ulDosDate >> 5 & 63);
        fields[0] = (int)((ulDosDate & 31) << 1);
    }

    /// <summary>
    /// Same as the internal reader, with null passed for the internal-info output.
    /// </summary>
    internal static int unzGetCurrentFileInfo(unz_s* file, unz_file_info_s* pfile_info, sbyte* szFileName, uint fileNameBufferSize, void* extraField, uint extraFieldBufferSize, sbyte* szComment, uint commentBufferSize)
    {
        return unzlocal_GetCurrentFileInfoInternal(file, pfile_info, null, szFileName, fileNameBufferSize, extraField, extraFieldBufferSize, szComment, commentBufferSize);
    }

    /// <summary>
    /// Points the directory cursor at offset 20 to the start of the central directory (offset 36)
    /// and sets the entry index to 0, then caches the entry's info at offsets 40 and 120. The flag
    /// at offset 24 records whether that read succeeded, and unzGoToNextFile refuses to move while
    /// it is 0.
    /// </summary>
    internal static int unzGoToFirstFile(unz_s* file)
    {
        if (file == null)
        {
            return -102;
        }
        *(int*)&((byte*)file)[20] = *(int*)&((byte*)file)[36];
        *(int*)&((byte*)file)[16] = 0;
        int num = unzlocal_GetCurrentFileInfoInternal(file, (unz_file_info_s*)&((byte*)file)[40], (unz_file_info_internal_s*)&((byte*)file)[120], null, 0u, null, 0u, null, 0u);
        uint num2;
        if (num == 0)
        {
            num2 = 1u;
        }
        else
        {
            num2 = 0u;
        }
        *(int*)&((byte*)file)[24] = (int)num2;
        return num;
    }

    internal static int unzGoToNextFile(unz_s* file)
    {
        if (file == null)
        {
            return -102;
        }
        if (*(int*)&((byte*)file)[24] == 0)
        {
            return -100;
        }
        // The next entry starts after the current one's 46-byte fixed header plus its name, extra
        // and comment lengths (offsets 72, 80 and 76). For example, a 10-byte name, no extra field
        // and a 4-byte comment advance the cursor 60 bytes. An index that would equal the entry
        // count at offset 4 reports -100 instead.
        uint num = (uint)(*(int*)&((byte*)file)[16] + 1);
        if ((int)num == *(int*)&((byte*)file)[4])
        {
            return -100;
        }
        *(int*)&((byte*)file)[20] = *(int*)&((byte*)file)[20] + (*(int*)&((byte*)file)[72] + *(int*)&((byte*)file)[80] + *(int*)&((byte*)file)[76] + 46);
        *(int*)&((byte*)file)[16] = (int)num;
        int num2 = unzlocal_GetCurrentFileInfoInternal(file, (unz_file_info_s*)&((byte*)file)[40], (unz_file_info_internal_s*)&((byte*)file)[120], null, 0u, null, 0u, null, 0u);
        uint num3;
        if (num2 == 0)
        {
            num3 = 1u;
        }
        else
        {
            num3 = 0u;
        }
        *(int*)&((byte*)file)[24] = (int)num3;
        return num2;
    }

    /// <summary>
    /// Needs an open entry, whose read state is at offset 124. It returns the value at offset 24 of
    /// that state, or -102 when no entry is open.
    /// </summary>
    internal static int unztell(unz_s* file)
    {
        int result;
        if (file == null)
        {
            result = -102;
        }
        else
        {
            file_in_zip_read_info_s* ptr = (file_in_zip_read_info_s*)*(int*)&((byte*)file)[124];
            if (ptr == null)
            {
                result = -102;
            }
            else
            {
                result = *(int*)&((byte*)ptr)[24];
            }
        }
        return result;
    }

    /// <summary>
    /// Reports 1 once the remaining count at offset 92 of the open entry's read state reaches 0,
    /// and 0 before that; it returns -102 when nothing is open.
    /// </summary>
    internal static int unzeof(unz_s* file)
    {
        int result;
        if (file == null)
        {
            result = -102;
        }
        else
        {
            file_in_zip_read_info_s* ptr = (file_in_zip_read_info_s*)*(int*)&((byte*)file)[124];
            if (ptr == null)
            {
                result = -102;
            }
            else if (*(int*)&((byte*)ptr)[92] == 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }
        }
        return result;
    }

    /// <summary>
    /// The extra field's unread size is its total at offset 72 minus the amount already read at
    /// offset 76, and a null buf returns that size without reading. Otherwise up to len bytes are
    /// read from the field's file offset at 68 plus the amount already read. The result is the
    /// count read, 0 when nothing is left, or -1 on a seek or read failure.
    /// </summary>
    internal static int unzGetLocalExtrafield(unz_s* file, void* buf, uint len)
    {
        int result;
        if (file == null)
        {
            result = -102;
        }
        else
        {
            file_in_zip_read_info_s* ptr = (file_in_zip_read_info_s*)*(int*)&((byte*)file)[124];
            if (ptr == null)
            {
                result = -102;
            }
            else
            {
                uint num = (uint)(*(int*)&((byte*)ptr)[76]);
                uint num2 = (uint)(*(int*)&((byte*)ptr)[72]) - num;
                if (buf == null)
                {
                    result = (int)num2;
                }
                else
                {
                    uint num3;
                    if (len > num2)
                    {
                        num3 = num2;
                    }
                    else
                    {
                        num3 = len;
                    }
                    if (num3 == 0)
                    {
                        result = 0;
                    }
                    else
                    {
                        if (lufseek((LUFILE*)*(int*)&((byte*)ptr)[96], *(int*)&((byte*)ptr)[68] + (int)num, 0) != 0)
                        {
                            result = -1;
                            return result;
                        }
                        if (lufread(buf, num3, 1u, (LUFILE*)*(int*)&((byte*)ptr)[96]) != 1u)
                        {
                            result = -1;
                            return result;
                        }
                        result = (int)num3;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Releases the open entry's read state whatever the outcome: its buffer at offset 0, the
    /// inflate stream when the flag at offset 64 says it was initialised, and the state itself. It
    /// then clears the pointer at offset 124. The result is -105 only when all data was read
    /// (offset 92 is 0) and the computed value at 80 differs from the expected one at 84; otherwise
    /// it is 0.
    /// </summary>
    internal static int unzCloseCurrentFile(unz_s* file)
    {
        int num = 0;
        int result;
        if (file == null)
        {
            result = -102;
        }
        else
        {
            file_in_zip_read_info_s* ptr = (file_in_zip_read_info_s*)*(int*)&((byte*)file)[124];
            if (ptr == null)
            {
                result = -102;
            }
            else
            {
                if (*(int*)&((byte*)ptr)[92] == 0 && *(int*)&((byte*)ptr)[80] != *(int*)&((byte*)ptr)[84])
                {
                    num = -105;
                }
                uint num2 = (uint)(*(int*)ptr);
                if (num2 != 0)
                {
                    free((void*)num2);
                    *(int*)ptr = 0;
                }
                *(int*)ptr = 0;
                if (*(int*)&((byte*)ptr)[64] != 0)
                {
                    inflateEnd((z_stream_s*)((byte*)ptr + 4));
                }
                *(int*)&((byte*)ptr)[64] = 0;
                free(ptr);
                *(int*)&((byte*)file)[124] = 0;
                result = num;
            }
        }
        return result;
    }

    /// <summary>
    /// Reads up to uSizeBuf bytes of the archive comment, whose length is at offset 8, starting 22
    /// bytes past the position stored at offset 28. A zero terminator is written only when the
    /// buffer is larger than the comment. A 10-byte comment into a 64-byte buffer reads 10 bytes
    /// and sets szComment[10] to 0, while a 10-byte buffer gets no terminator. The result is the
    /// byte count read, or -1 on a seek or read failure.
    /// </summary>
    internal static int unzGetGlobalComment(unz_s* file, sbyte* szComment, uint uSizeBuf)
    {
        int result;
        if (file == null)
        {
            result = -102;
        }
        else
        {
            uint num2;
            uint num = uSizeBuf;
            num2 = (uint)(*(int*)&((byte*)file)[8]);
            if (uSizeBuf > num2)
            {
                num = num2;
            }
            if (lufseek((LUFILE*)*(int*)file, *(int*)&((byte*)file)[28] + 22, 0) != 0)
            {
                result = -1;
            }
            else
            {
                if (num > 0)
                {
                    *szComment = 0;
                    if (lufread(szComment, num, 1u, (LUFILE*)*(int*)file) != 1u)
                    {
                        result = -1;
                        return result;
                    }
                }
                if (szComment != null)
                {
                    num2 = (uint)(*(int*)&((byte*)file)[8]);
                    if (uSizeBuf > num2)
                    {
                        szComment[num2] = 0;
                    }
                }
                result = (int)num;
            }
        }
        return result;
    }

    /// <summary>
    /// Sets the open archive to none and the slots at offsets 4 and 308 to -1; OpenZipU applies the
    /// same three writes to a fresh block.
    /// </summary>
    internal static TUnzip* InitUnzip(TUnzip* b)
    {
        *(int*)b = 0;
        *(int*)&((byte*)b)[4] = -1;
        *(int*)&((byte*)b)[308] = -1;
        return b;
    }

    /// <summary>
    /// A current-item index other than -1 means an item is open, so it is closed before the archive
    /// itself. Both slots are then reset, and 0 is always returned.
    /// </summary>
    internal static uint CloseUnzip(TUnzip* b)
    {
        if (*(int*)&((byte*)b)[4] != -1)
        {
            unzCloseCurrentFile((unz_s*)*(int*)b);
        }
        *(int*)&((byte*)b)[4] = -1;
        int num = *(int*)b;
        if (num != 0)
        {
            unzClose((unz_s*)num);
        }
        *(int*)b = 0;
        return 0u;
    }

    /// <summary>
    /// Allocates a 572-byte TUnzip, opens the source through TUnzipOpen and records that result in
    /// lasterrorU. On failure the TUnzip is freed and null is returned. On success it returns an
    /// 8-byte handle: the first word, 1, marks it as an unzip handle, and the second points to the
    /// TUnzip. GetZipItemA, FindZipItemA, UnzipItem and CloseZipU all check that marker.
    /// </summary>
    internal static HZIP__* OpenZipU(void* z, uint len, uint flags)
    {
        TUnzip* ptr = (TUnzip*)@new(572u);
        bool constructed = false;
        TUnzip* result;
        try
        {
            if (ptr != null)
            {
                *(int*)ptr = 0;
                *(int*)&((byte*)ptr)[4] = -1;
                *(int*)&((byte*)ptr)[308] = -1;
                result = ptr;
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(ptr);
            }
        }
        lasterrorU = TUnzipOpen(result, z, len, flags);
        if (lasterrorU != 0)
        {
            delete(result);
            return null;
        }
        TUnzipHandleData* ptr3 = (TUnzipHandleData*)@new(8u);
        *(int*)ptr3 = 1;
        *(int*)&((byte*)ptr3)[4] = (int)result;
        return (HZIP__*)ptr3;
    }

    /// <summary>
    /// The three item calls share one guard: a null handle yields 65536 and a handle whose first
    /// word is not 1 yields 524288, both also stored in lasterrorU. Otherwise the TUnzip call's
    /// result is stored and returned.
    /// </summary>
    internal static uint GetZipItemA(HZIP__* hz, int index, ZIPENTRY* ze)
    {
        uint result;
        if (hz == null)
        {
            lasterrorU = 65536u;
            result = 65536u;
        }
        else if (*(int*)hz != 1)
        {
            lasterrorU = 524288u;
            result = 524288u;
        }
        else
        {
            lasterrorU = TUnzipGet((TUnzip*)*(int*)&((byte*)hz)[4], index, ze);
            result = lasterrorU;
        }
        return result;
    }

    internal static uint FindZipItemA(HZIP__* hz, sbyte* name, [MarshalAs(UnmanagedType.U1)] bool ic, int* index, ZIPENTRY* ze)
    {
        uint result;
        if (hz == null)
        {
            lasterrorU = 65536u;
            result = 65536u;
        }
        else if (*(int*)hz != 1)
        {
            lasterrorU = 524288u;
            result = 524288u;
        }
        else
        {
            lasterrorU = TUnzipFind((TUnzip*)*(int*)&((byte*)hz)[4], name, ic, index, ze);
            result = lasterrorU;
        }
        return result;
    }

    internal static uint UnzipItem(HZIP__* hz, int index, void* dst, uint len, uint flags)
    {
        uint result;
        if (hz == null)
        {
            lasterrorU = 65536u;
            result = 65536u;
        }
        else if (*(int*)hz != 1)
        {
            lasterrorU = 524288u;
            result = 524288u;
        }
        else
        {
            lasterrorU = TUnzipUnzip((TUnzip*)*(int*)&((byte*)hz)[4], index, dst, len, flags);
            result = lasterrorU;
        }
        return result;
    }

    /// <summary>
    /// Closes the archive, then frees the TUnzip and the handle block, so the handle is unusable
    /// afterwards. lasterrorU holds CloseUnzip's result, which is always 0.
    /// </summary>
    internal static uint CloseZipU(HZIP__* hz)
    {
        uint result;
        if (hz == null)
        {
            lasterrorU = 65536u;
            result = 65536u;
        }
        else if (*(int*)hz != 1)
        {
            lasterrorU = 524288u;
            result = 524288u;
        }
        else
        {
            TUnzip* ptr = (TUnzip*)*(int*)&((byte*)hz)[4];
            lasterrorU = CloseUnzip(ptr);
            delete(ptr);
            delete(hz);
            result = lasterrorU;
        }
        return result;
    }

    /// <summary>
    /// Checks for the marker word that OpenZipU writes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsZipHandleU(HZIP__* hz)
    {
        if (hz == null)
        {
            return false;
        }
        return *(int*)hz == 1;
    }

    /// <summary>
    /// A reason of uint.MaxValue means no DllMain notification has been recorded; 1 and 0 are the
    /// process attach and detach values the two checks below test for.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainAttached()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessAttach()
    {
        return __native_dllmain_reason == 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessDetach()
    {
        return __native_dllmain_reason == 0u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritAttached()
    {
        return __native_vcclrit_reason != uint.MaxValue;
    }

    /// <summary>
    /// Native start-up is needed when no DllMain reason is recorded, when a vcclrit reason is
    /// recorded, or when the DllMain reason is neither process attach (1) nor detach (0).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeStartup()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// The cookie is ignored, and the result is always 0.
    /// </summary>
    internal static int KeepCookieAlive(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True while per-process initialisation is present but unfinished, or while native
    /// initialisation is present, unfinished and its start-up state is still 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupActive()
    {
        return (HasPerProcess() && !initializedPerProcess) || (HasNative() && !initializedNative && (int)__native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitComplete()
    {
        return initialized;
    }

    internal static void ResetExitCount()
    {
        exitCallbackEnabled = 0;
    }

    internal static void ResetExitFlag()
    {
        appExitGate = 0;
    }

    internal static void ResetCleanupDone()
    {
        cleanupDone = false;
    }

    internal static void ResetLoadProgress()
    {
        loadProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetShutdownProgress()
    {
        shutdownProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetUnloadProgress()
    {
        unloadProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetStartupProgress()
    {
        startupProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    /// <summary>
    /// Each load step first stores its failure message in the handle through SetHandleTarget. If a
    /// later step throws, LoadModule reads the most recent message back with GetHandleTarget for
    /// the ModuleLoadException.
    /// </summary>
    internal static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* u)
    {
        SetHandleTarget((ManagedHandle*)u, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RunDefaultDomainInitializers();
    }

    /// <summary>
    /// OnAppDomainUnload is attached to both DomainUnload and ProcessExit, and appExitGate makes
    /// its body run only once.
    /// </summary>
    [DebuggerStepThrough]
    internal static void RegisterUnloadHandler(CrtImplementationDetails.LanguageSupport* u)
    {
        SetHandleTarget((ManagedHandle*)u, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(OnAppDomainUnload));
    }

    internal static void NotifyAppExit()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks, then marks per-process state uninitialised. _cexit and the reset of
    /// the native start-up state happen only when the module constructor did the native
    /// initialisation, so native state set up elsewhere is left alone. Always returns 0.
    /// </summary>
    internal static int ExitCallbackHandler(void* cookie)
    {
        _exit_callback();
        initializedPerProcess = false;
        if (initializedNativeFromModuleConstructor)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            initializedNativeFromModuleConstructor = false;
        }
        initializedNative = false;
        return 0;
    }

    /// <summary>
    /// Does its work only when exitCallbackEnabled is nonzero and this call is the first to flip
    /// appExitGate from 0. It decrements the domain count and runs the exit callbacks. It
    /// uninitialises the default domain only when the count reached 0, that is, when this was the
    /// last initialised domain.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        if (exitCallbackEnabled != 0 && Interlocked.Exchange(ref appExitGate, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref initializedDomainCount) == 0;
            _app_exit_callback();
            if (flag)
            {
                UninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Undoes the increment made in LoadModule, in the same order as OnAppDomainUnload. Any
    /// exception thrown during cleanup is wrapped together with the original failure in a nested
    /// module-load exception, so neither is lost.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void CleanupAfterFailure(CrtImplementationDetails.LanguageSupport* u, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref initializedDomainCount) == 0;
            NotifyAppExit();
            if (flag)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// The increment sits in the finally block of an empty try inside a constrained region, so an
    /// asynchronous exception cannot split it from the flag assignment. The flag tells the catch
    /// blocks whether CleanupAfterFailure must undo the increment. A failure ends in
    /// ThrowModuleLoadException with the last stored message, unless the cleanup itself throws
    /// first.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static void LoadModule(CrtImplementationDetails.LanguageSupport* u)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((ManagedHandle*)u, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref initializedDomainCount);
                flag = true;
            }
            InitializeModule(u);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                CleanupAfterFailure(u, ex);
            }
            ThrowModuleLoadException(GetHandleTarget((ManagedHandle*)u), ex);
        }
        catch
        {
            if (flag)
            {
                CleanupAfterFailure(u, null);
            }
            ThrowModuleLoadException(GetHandleTarget((ManagedHandle*)u), (Exception)null);
        }
    }

    internal static CrtImplementationDetails.LanguageSupport* CreateNativeHandle(CrtImplementationDetails.LanguageSupport* pt)
    {
        AllocHandle((ManagedHandle*)pt);
        return pt;
    }

    internal static void FreeNativeHandle(CrtImplementationDetails.LanguageSupport* pt)
    {
        FreeHandle((ManagedHandle*)pt);
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value in the first 4 bytes of
    /// pHandle; SetHandleTarget, GetHandleTarget and FreeHandle all work through that same slot.
    /// </summary>
    [DebuggerStepThrough]
    internal static ManagedHandle* AllocHandle(ManagedHandle* pHandle)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(int*)pHandle = (int)intPtr.ToPointer();
        return pHandle;
    }

    /// <summary>
    /// Releases the GCHandle and then zeroes the slot, leaving no stale handle value behind.
    /// </summary>
    [DebuggerStepThrough]
    internal static void FreeHandle(ManagedHandle* pHandle)
    {
        IntPtr value = new IntPtr(*(int*)pHandle);
        ((GCHandle)value).Free();
        *(int*)pHandle = 0;
    }

    [DebuggerStepThrough]
    internal static ManagedHandle* SetHandleTarget(ManagedHandle* pHandle, string t)
    {
        IntPtr value = new IntPtr(*(int*)pHandle);
        GCHandle handle = (GCHandle)value;
        handle.Target = t;
        return pHandle;
    }

    /// <summary>
    /// The target is cast to string, so only strings belong in this handle; a null target returns
    /// null.
    /// </summary>
    internal static string GetHandleTarget(ManagedHandle* pHandle)
    {
        IntPtr value = new IntPtr(*(int*)pHandle);
        return (string)((GCHandle)value).Target;
    }

    /// <summary>
    /// A nonzero result from the registration ends the process through abort.
    /// </summary>
    internal static void _AtModuleExit_m(delegate*<void> pf)
    {
        if (_atexit_m_appdomain(pf) != 0)
        {
            abort();
        }
    }

    /// <summary>
    /// Node layout: the next pointer at offset 0 and the facet pointer at offset 4; RegisterFacet
    /// builds nodes with the same layout inline.
    /// </summary>
    internal static std._Fac_node* ConstructFacNode(std._Fac_node* _This, std._Fac_node* _Nextarg, std.locale.facet* _Facptrarg)
    {
        *(int*)_This = (int)_Nextarg;
        *(int*)&((byte*)_This)[4] = (int)_Facptrarg;
        return _This;
    }

    /// <summary>
    /// Runs under the lock taken by EnterLockit(0). The lock is taken in the finally of an empty
    /// try, so acquisition and the flag assignment happen together, and the outer finally releases
    /// the lock only if it was taken. Nodes are popped from the head and each is deleted through
    /// DeleteFacNode with bit 0 set, which leaves facetListHead null.
    /// </summary>
    internal static void _Fac_tidy_m()
    {
        bool flag = false;
        int num = 0;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                EnterLockit(num);
                flag = true;
            }
            while (facetListHead != null)
            {
                std._Fac_node* ptr = facetListHead;
                facetListHead = (std._Fac_node*)*(int*)facetListHead;
                DeleteFacNode(ptr, 1u);
            }
        }
        finally
        {
            if (flag)
            {
                LeaveLockit(num);
            }
        }
    }

    /// <summary>
    /// Destroys the node, then frees its memory only when bit 0 of A_0 is set.
    /// </summary>
    internal static void* DeleteFacNode(std._Fac_node* pthis, uint A_0)
    {
        DestroyFacNode(pthis);
        if ((A_0 & 1) != 0)
        {
            delete(pthis);
        }
        return pthis;
    }

    /// <summary>
    /// When the list is empty, the first registration schedules _Fac_tidy_m to run at module exit.
    /// Each facet is then pushed onto the head of the list in a new 8-byte node, so the tidy pass
    /// frees nodes in reverse order of registration.
    /// </summary>
    internal static void RegisterFacet(std.locale.facet* pfac)
    {
        if (facetListHead == null)
        {
            _AtModuleExit_m(&_Fac_tidy_m);
        }
        std._Fac_node* ptr = (std._Fac_node*)@new(8u);
        bool constructed = false;
        std._Fac_node* result;
        try
        {
            if (ptr != null)
            {
                *(int*)ptr = (int)facetListHead;
                *(int*)&((byte*)ptr)[4] = (int)pfac;
                result = ptr;
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(ptr);
            }
        }
        facetListHead = result;
    }

    /// <summary>
    /// Converts the raw handle back into a GCHandle and returns it boxed; it returns null while no
    /// handle is stored.
    /// </summary>
    [DebuggerStepThrough]
    internal static ValueType GetManagedValue()
    {
        if (managedHandle != null)
        {
            IntPtr value = new IntPtr(managedHandle);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    /// <summary>
    /// Clears managedHandle before handing the object to SetLockObject, so GetManagedValue returns
    /// null afterwards.
    /// </summary>
    [DebuggerStepThrough]
    internal static void SetManagedValue(object value)
    {
        managedHandle = null;
        SetLockObject(value);
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasManagedValue()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// Creates the lock object on first use and restarts the depth at 0, then counts this call;
    /// each call is balanced by ReleaseLock or ReleaseLockDepth.
    /// </summary>
    [DebuggerStepThrough]
    internal static void EnsureManagedValue()
    {
        if (!HasManagedValue())
        {
            object value = new object();
            managedHandle = null;
            SetLockObject(value);
            lockDepth = 0;
        }
        lockDepth = lockDepth + 1;
    }

    /// <summary>
    /// ReleaseLock and ReleaseLockDepth behave identically: the lock object is freed when the last
    /// reference is released.
    /// </summary>
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        lockDepth = lockDepth - 1;
        if (lockDepth == 0)
        {
            FreeLockObject();
        }
    }

    /// <summary>
    /// EnterLock and ExitLock use the lock object as it stands, while TryEnterLock and TryExitLock
    /// first check that it exists and return false without locking when it does not.
    /// </summary>
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (HasManagedValue())
        {
            Monitor.Enter(GetLockObject());
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (HasManagedValue())
        {
            Monitor.Exit(GetLockObject());
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference and reports whether the lock object exists afterwards.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PrepareManagedValue()
    {
        EnsureManagedValue();
        return HasManagedValue();
    }

    [DebuggerStepThrough]
    internal static void ReleaseLockDepth()
    {
        lockDepth = lockDepth - 1;
        if (lockDepth == 0)
        {
            FreeLockObject();
        }
    }

    /// <summary>
    /// Allocates a 128-byte block, 32 slots of 4 bytes, for the module exit list and stores its
    /// start pointer only in encoded form; begin equal to end means the list is empty. Returns 1
    /// only when the lock object could be prepared, and 0 without allocating otherwise.
    /// </summary>
    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        int result = 0;
        if (PrepareManagedValue())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)_encode_pointer(block.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Uses the same layout as _initatexit_m for the per-domain list, but returns 1 even when the
    /// lock object is not prepared and nothing is allocated.
    /// </summary>
    [DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        if (PrepareManagedValue())
        {
            IntPtr block = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)_encode_pointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer value as a metadata token of this module, resolves it to a method handle
    /// and returns that method's native entry point as a function pointer.
    /// </summary>
    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StringIsEmpty(std.basic_string* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void QSR_GetViconnetFullPath(sbyte* A_0, e_QS_PathType A_1, sbyte* A_2, sbyte* A_3, uint A_4);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint inet_addr(sbyte* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern void* OpenEventA(uint A_0, int A_1, sbyte* A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetPrivateProfileStringA(sbyte* A_0, sbyte* A_1, sbyte* A_2, sbyte* A_3, uint A_4, sbyte* A_5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetTimeZoneInformation(_TIME_ZONE_INFORMATION* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int setsockopt(uint A_0, int A_1, int A_2, sbyte* A_3, int A_4);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int RegEnumKeyExA(HKEY__* A_0, uint A_1, sbyte* A_2, uint* A_3, uint* A_4, sbyte* A_5, uint* A_6, _FILETIME* A_7);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int atoi(sbyte* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* strerror(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetAdaptersInfo(_IP_ADAPTER_INFO* A_0, uint* A_1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* NewArray(uint A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetComputerNameA(sbyte* A_0, uint* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern uint StringLength(sbyte* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CompareTimeValues(int* A_0, int* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsStreamGood(std.ios_base* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int GetStreamState(std.ios_base* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetStreamFlags(std.ios_base* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern int SetStreamFlags(std.ios_base* A_0, int A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void DestroyInFile(std.basic_ifstream* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ClearStreamState(std.basic_ios* A_0, int A_1, [MarshalAs(UnmanagedType.U1)] bool A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void SetStreamState(std.basic_ios* A_0, int A_1, [MarshalAs(UnmanagedType.U1)] bool A_2);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern std.basic_streambuf* GetStreamBuffer(std.basic_ios* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern std.basic_istream* ReadStream(std.basic_istream* A_0, sbyte* A_1, int A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_istream* SeekInStream(std.basic_istream* A_0, int A_1, int A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern std.fpos* TellInStream(std.basic_istream* A_0, std.fpos* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern std.basic_ifstream* ConstructInFile(std.basic_ifstream* A_0, int A_1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern std.basic_ifstream* ConstructInFile(std.basic_ifstream* A_0, sbyte* A_1, int A_2, int A_3, int A_4);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern bool IsInFileOpen(std.basic_ifstream* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void OpenInFile(std.basic_ifstream* A_0, sbyte* A_1, int A_2, int A_3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void CloseInFile(std.basic_ifstream* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsOutFileOpen(std.basic_ofstream* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PutStreamChar(std.basic_streambuf* A_0, sbyte A_1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern int PutStreamChars(std.basic_streambuf* A_0, sbyte* A_1, int A_2);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void LockStreamBuffer(std.basic_streambuf* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern void UnlockStreamBuffer(std.basic_streambuf* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern std.basic_ostream* GetTiedStream(std.basic_ios* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void FinishOutput(std.basic_ostream* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern sbyte GetFillChar(std.basic_ios* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxQueryExceptionSize();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxDetectRethrow(void* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint GetTempFileNameA(sbyte* A_0, sbyte* A_1, uint A_2, sbyte* A_3);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __CxxUnregisterExceptionObject(void* A_0, int A_1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxExceptionFilter(void* A_0, void* A_1, int A_2, void* A_3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strncpy(sbyte* A_0, sbyte* A_1, uint A_2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int @remove(sbyte* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int __CxxRegisterExceptionObject(void* A_0, void* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IsUncaughtException();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    public static extern sbyte* GetStringData(std.basic_string* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void GetSystemTime(_SYSTEMTIME* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int GetVersionExA(_OSVERSIONINFOA* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern sbyte* strtok(sbyte* A_0, sbyte* A_1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern int CompareQS_Times(s_QS_Time* A_0, s_QS_Time* A_1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void* malloc(uint A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int send(uint A_0, sbyte* A_1, int A_2, int A_3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void free(void* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SystemTimeToFileTime(_SYSTEMTIME* A_0, _FILETIME* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int listen(uint A_0, int A_1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _strnicmp(sbyte* A_0, sbyte* A_1, uint A_2);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint accept(uint A_0, sockaddr* A_1, int* A_2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int RegFlushKey(HKEY__* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegCreateKeyExA(HKEY__* A_0, sbyte* A_1, uint A_2, sbyte* A_3, uint A_4, uint A_5, _SECURITY_ATTRIBUTES* A_6, HKEY__** A_7, uint* A_8);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegSetValueExA(HKEY__* A_0, sbyte* A_1, uint A_2, uint A_3, byte* A_4, uint A_5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern HWND__* FindWindowA(sbyte* A_0, sbyte* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint fwrite(void* A_0, uint A_1, uint A_2, _iobuf* A_3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ferror(_iobuf* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _fileno(_iobuf* A_0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int _findfirst32(sbyte* A_0, _finddata32_t* A_1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint fread(void* A_0, uint A_1, uint A_2, _iobuf* A_3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int _mkdir(sbyte* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* A_0, sbyte* A_1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int _findnext32(int A_0, _finddata32_t* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _findclose(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern int GetFileAttributesExA(sbyte* A_0, _GET_FILEEX_INFO_LEVELS A_1, void* A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _endthread();

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int feof(_iobuf* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int _filelength(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void exit(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* __iob_func();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern tm* _gmtime32(int* A_0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern QSR_FileHandle__* QSR_OpenFile(sbyte* A_0, int A_1, int A_2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DuplicateHandle(void* A_0, void* A_1, void* A_2, void** A_3, uint A_4, int A_5, uint A_6);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentDirectoryA(uint A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetFileType(void* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CreateDirectoryA(sbyte* A_0, _SECURITY_ATTRIBUTES* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int ReadFile(void* A_0, void* A_1, uint A_2, uint* A_3, _OVERLAPPED* A_4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int WriteFile(void* A_0, void* A_1, uint A_2, uint* A_3, _OVERLAPPED* A_4);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int SetFileTime(void* A_0, _FILETIME* A_1, _FILETIME* A_2, _FILETIME* A_3);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern byte* _mbsstr(byte* A_0, byte* A_1);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* calloc(uint A_0, uint A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern QSR_FileHandle__* QSR_CreateFile(sbyte* A_0, int A_1);

    /// <summary>
    /// luftell and lufseek pass move methods 0, 1 and 2 for the file start, the current position
    /// and the end; luftell passes distance 0 with a null high-word pointer to read the current
    /// position.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    public static extern uint SetFilePointer(void* A_0, int A_1, int* A_2, uint A_3);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern byte* _mbsnbcpy(byte* A_0, byte* A_1, uint A_2);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int DosDateTimeToFileTime(ushort A_0, ushort A_1, _FILETIME* A_2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern void* _getFiberPtrId();

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _amsg_exit(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    /// <summary>
    /// Both overloads always throw; the one-argument form passes a null inner exception.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ThrowModuleLoadException(string text, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(text, innerException);
    }

    [SuppressUnmanagedCodeSecurity]
    public static void ThrowModuleLoadException(string text)
    {
        throw new CrtImplementationDetails.ModuleLoadException(text, null);
    }

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void ThrowModuleLoadFailure();

    /// <summary>
    /// Always throws, carrying both the primary load failure and the exception raised while
    /// cleaning up after it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void ThrowNestedModuleLoadException(Exception hostException, Exception useException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to load.\n", hostException, useException);
    }

    /// <summary>
    /// Adds the same handler to both events, so one handler can be invoked twice;
    /// OnAppDomainUnload's gate absorbs the second call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static void RegisterModuleUninitializer(EventHandler Entry)
    {
        AppDomain.CurrentDomain.DomainUnload += Entry;
        AppDomain.CurrentDomain.ProcessExit += Entry;
    }

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void _cexit();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern std.locale.facet* ReleaseFacet(std.locale.facet* A_0);

    /// <summary>
    /// _Fac_tidy_m pairs EnterLockit and LeaveLockit with the same argument, 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void EnterLockit(int A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void LeaveLockit(int A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void abort();

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain keep their exit-list pointers only in the form this
    /// call returns; _decode_pointer turns them back into usable addresses.
    /// </summary>
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encode_pointer(void* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    public static extern void* _decode_pointer(void* A_0);

    [DllImport("win32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encoded_null();
}
