// The agent run as a Windows service: its construction, its service (CNTService) and the program's start.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// Main sets this to null once DeleteAgent has run, so it no longer points at the deleted
    /// agent.
    /// </summary>
    internal static CVNAgent* agentInstance;

    internal static CLogFile* logFileInstance;

    /// <summary>
    /// Main sets this to the service it builds before the dispatcher starts, and clears it after
    /// that service is destroyed and freed.
    /// </summary>
    internal static CNTService* runningService;

    /// <summary>
    /// Held in a static field so that the delegate behind the function pointer given to
    /// StartServiceCtrlDispatcherA stays reachable, and is not collected, while the dispatcher can
    /// still call it.
    /// </summary>
    internal static LPSERVICE_MAIN_FUNCTIONA serviceMain = RunService;

    /// <summary>
    /// Static for the same reason: its function pointer is registered as the control handler and
    /// can be called at any time until the service stops.
    /// </summary>
    internal static LPHANDLER_FUNCTION serviceHandler = HandleServiceControl;

    [DllImport("win32", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern SERVICE_STATUS_HANDLE__* RegisterServiceCtrlHandlerA(sbyte* arg0, void* arg1);

    /// <summary>
    /// Builds an agent in memory the caller provides. It zeroes all 600 bytes and resets the
    /// CVersion at 16. It then allocates and zeroes a 632-byte CSetupServer, stores a back pointer
    /// to the agent at the server's 12, and resets the server's CVersion at 620. The agent owns
    /// that server through 32 until DestroyAgent runs. Pointers are stored as 4-byte ints, which
    /// ties these layouts to a 32-bit process.
    /// </summary>
    internal static CVNAgent* ConstructAgent(CVNAgent* b)
    {
        // Zeroes four bytes per step; 600 and every other size zeroed this way (632, 140, 68,
        // 9052) is a multiple of 4, so no tail byte is left over.
        for (int i = 0; i < 600; i += 4)
        {
            *(int*)&((byte*)b)[i] = 0;
        }
        ResetVersion((CVersion*)&((byte*)b)[16]);
        CSetupServer* setup = (CSetupServer*)@new(632u);
        for (int i = 0; i < 632; i += 4)
        {
            *(int*)&((byte*)setup)[i] = 0;
        }
        *(int*)&((byte*)setup)[12] = (int)b;
        ResetVersion((CVersion*)&((byte*)setup)[620]);
        *(int*)&((byte*)b)[32] = (int)setup;
        return b;
    }

    /// <summary>
    /// Deletes the setup server that ConstructAgent stored at 32 and zeroes that field; the agent's
    /// own memory is left to its owner.
    /// </summary>
    internal static void DestroyAgent(CVNAgent* b)
    {
        delete((void*)*(int*)&((byte*)b)[32]);
        *(int*)&((byte*)b)[32] = 0;
    }

    /// <summary>
    /// Zeroes the 140 bytes of a CLogFile and sets nothing else.
    /// </summary>
    internal static CLogFile* ConstructLogFile(CLogFile* b)
    {
        for (int i = 0; i < 140; i += 4)
        {
            *(int*)&((byte*)b)[i] = 0;
        }
        return b;
    }

    /// <summary>
    /// Reads the CVersion that ConstructAgent reset at 620 of the setup server, in the packed form
    /// that PackVersion returns.
    /// </summary>
    internal static uint GetSetupClientVersion(CSetupServer* b)
    {
        return PackVersion((CVersion*)&((byte*)b)[620]);
    }

    internal static uint ReadSetupDword(byte* b)
    {
        return (uint)*(int*)b;
    }

    // The service's state lives in its SERVICE_STATUS at 32: type 32, state 36, controls accepted 40.
    internal static void SetServiceState(CNTService* b, uint state)
    {
        *(int*)&((byte*)b)[36] = (int)state;
        // Only dwCurrentState (36) changes, but the whole 28-byte status is sent each time with
        // the handle at 60, which stays 0 until NTServiceMain registers the handler.
        SetServiceStatus((SERVICE_STATUS_HANDLE__*)*(int*)&((byte*)b)[60], (_SERVICE_STATUS*)&((byte*)b)[32]);
    }

    /// <summary>
    /// The ServiceMain body, which leaves argc and argv unused. It creates the stop event
    /// (manual-reset, unsignalled) before registering the handler, so NTServiceHandler always has a
    /// handle to set. Type 16 is SERVICE_WIN32_OWN_PROCESS, and 5 accepts stop (1) and shutdown
    /// (4).
    /// </summary>
    internal static void NTServiceMain(CNTService* b, uint argc, sbyte** argv)
    {
        *(int*)&((byte*)b)[64] = (int)CreateEventA(null, 1, 0, null);
        *(int*)&((byte*)b)[60] = (int)RegisterServiceCtrlHandlerA(StringCStr((std.basic_string*)b), Marshal.GetFunctionPointerForDelegate(serviceHandler).ToPointer());
        *(int*)&((byte*)b)[32] = 16;
        *(int*)&((byte*)b)[40] = 5;
        // Reports START_PENDING (2) while OnServiceStart runs, then RUNNING (4) once it returns.
        SetServiceState(b, 2u);
        OnServiceStart((CNTService.Interface*)*(int*)&((byte*)b)[28]);
        SetServiceState(b, 4u);
        // uint.MaxValue is INFINITE: the thread waits here until the handler signals the event on
        // stop or shutdown.
        WaitForSingleObject((void*)*(int*)&((byte*)b)[64], uint.MaxValue);
        // STOPPED (1) is sent only after the wait, so it always follows the OnServiceStop that the
        // handler ran before setting the event.
        SetServiceState(b, 1u);
        CloseHandle((void*)*(int*)&((byte*)b)[64]);
    }

    /// <summary>
    /// Codes 1 (stop) and 5 (shutdown) take the same path, 4 (interrogate) reports the current
    /// state again, and every other code is ignored.
    /// </summary>
    internal static void NTServiceHandler(CNTService* b, uint dwCtrlCode)
    {
        switch (dwCtrlCode)
        {
            case 1u:
            case 5u:
            {
                // Reports STOP_PENDING (3), then does the stop work, then sets the event; setting
                // the event earlier would let NTServiceMain report STOPPED while OnServiceStop
                // still runs.
                SetServiceState(b, 3u);
                OnServiceStop((CNTService.Interface*)*(int*)&((byte*)b)[28]);
                SetEvent((void*)*(int*)&((byte*)b)[64]);
                break;
            }
            case 4u:
            {
                SetServiceState(b, (uint)*(int*)&((byte*)b)[36]);
                break;
            }
        }
    }

    /// <summary>
    /// Returns 0, or the dispatcher's Win32 error, for example 1063
    /// (ERROR_FAILED_SERVICE_CONTROLLER_CONNECT) when the program is started from a console rather
    /// than by the service control manager.
    /// </summary>
    internal static int Main()
    {
        CVNAgent* agent = GetVNAgentInstance();
        CNTService* service = (CNTService*)@new(68u);
        for (int i = 0; i < 68; i += 4)
        {
            *(int*)&((byte*)service)[i] = 0;
        }
        // nameof(CVNAgent) is the 8 characters CVNAgent; C#'s default locals initialization zeroes
        // the 16-byte buffer, so byte 8 is the terminating 0.
        byte* name = stackalloc byte[16];
        for (int i = 0; i < nameof(CVNAgent).Length; i++)
        {
            name[i] = (byte)nameof(CVNAgent)[i];
        }
        StringConstruct((std.basic_string*)service, (sbyte*)name);
        runningService = service;
        AttachService(agent, service);
        // The entry whose fields are both null ends the table, as StartServiceCtrlDispatcherA
        // requires.
        _SERVICE_TABLE_ENTRYA* table = stackalloc _SERVICE_TABLE_ENTRYA[2];
        table[0].lpServiceName = StringCStr((std.basic_string*)service);
        table[0].lpServiceProc = Marshal.GetFunctionPointerForDelegate(serviceMain).ToPointer();
        table[1].lpServiceName = null;
        table[1].lpServiceProc = null;
        int result = StartServiceCtrlDispatcherA(table) != 0 ? 0 : (int)GetLastError();
        // Teardown runs only after the dispatcher returns; the service object, whose string the
        // table's name points into, is destroyed last.
        DeleteAgent(agent, 1u);
        agentInstance = null;
        DestroyService(service);
        delete(service);
        runningService = null;
        return result;
    }
}
