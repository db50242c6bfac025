// Stand-in for the C++/CLI runtime's support members that load and unload a mixed module: its startup state,
// its initialization and uninitialization, the atexit lists, the facet list and the lock object.
using System;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace CrtImplementationDetails
{
    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal Exception NestedException;

        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }
}

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal unsafe partial class Module1
{
    // An executable: no DllMain or vcclrit reason.
    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static uint __native_vcclrit_reason = uint.MaxValue;

    internal static __enative_startup_state __native_startup_state;

    internal static bool initializedPerProcess;

    internal static bool initialized;

    internal static bool initializedNative;

    internal static int initializedDomainCount;

    internal static bool initializedNativeFromModuleConstructor;

    internal static std._Fac_node* facetListHead;

    internal static uint __exit_list_size;

    internal static void** __onexitbegin_m;

    internal static void** __onexitend_m;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void ModuleConstructor()
    {
        CrtImplementationDetails.LanguageSupport languageSupport;
        CreateNativeHandle(&languageSupport);
        try
        {
            LoadModule(&languageSupport);
        }
        finally
        {
            FreeNativeHandle(&languageSupport);
        }
    }

    // This module has a per-process part (its atexit list) and a native part (the host library).
    internal static bool HasPerProcess()
    {
        return true;
    }

    internal static bool HasNative()
    {
        return true;
    }

    // The default domain's initializers: this module has none.
    internal static void RunDefaultDomainInitializers()
    {
    }

    internal static void InitializeModule(CrtImplementationDetails.LanguageSupport* u)
    {
        if (AppDomain.CurrentDomain.IsDefaultAppDomain())
        {
            InitializeDefaultDomain(u);
        }
        if (__native_startup_state == __enative_startup_state.__initializing)
        {
            throw new InvalidOperationException();
        }
        // The C++/CLI runtime sets __initializing and runs the native C and C++ initializer tables
        // before it marks the state __initialized; this stub marks it __initialized at once and
        // runs no native initializers.
        if (__native_startup_state == __enative_startup_state.__uninitialized)
        {
            __native_startup_state = __enative_startup_state.__initialized;
            initializedNativeFromModuleConstructor = true;
        }
        initializedNative = true;
        initializedPerProcess = _initatexit_m() != 0;
        _initatexit_app_domain();
        initialized = true;
        exitCallbackEnabled = 1;
        RegisterUnloadHandler(u);
    }

    internal static void UninitializeDefaultDomain()
    {
        ExitCallbackHandler(null);
    }

    internal static void RunAtExitList(ref void** begin, ref void** end)
    {
        if (begin == null || _decode_pointer(begin) == null)
        {
            return;
        }
        void** first = (void**)_decode_pointer(begin);
        void** last = (void**)_decode_pointer(end);
        begin = (void**)_encoded_null();
        end = begin;
        while (--last >= first)
        {
            ((delegate*<void>)_decode_pointer(*last))();
        }
        Marshal.FreeHGlobal((IntPtr)first);
    }

    internal static void _app_exit_callback()
    {
        RunAtExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    internal static void _exit_callback()
    {
        RunAtExitList(ref __onexitbegin_m, ref __onexitend_m);
    }

    internal static int _atexit_m_appdomain(delegate*<void> pf)
    {
        if (__onexitbegin_app_domain == null || _decode_pointer(__onexitbegin_app_domain) == null)
        {
            return -1;
        }
        void** first = (void**)_decode_pointer(__onexitbegin_app_domain);
        uint count = (uint)((void**)_decode_pointer(__onexitend_app_domain) - first);
        first = (void**)Marshal.ReAllocHGlobal((IntPtr)first, (IntPtr)((count + 1) * sizeof(void*))).ToPointer();
        first[count] = _encode_pointer(pf);
        __onexitbegin_app_domain = (void**)_encode_pointer(first);
        __onexitend_app_domain = (void**)_encode_pointer(first + count + 1);
        __exit_list_size_app_domain = count + 1;
        return 0;
    }

    internal static void DestroyFacNode(std._Fac_node* b)
    {
        delete(ReleaseFacet((std.locale.facet*)*(int*)&((byte*)b)[4]));
    }

    internal static void SetLockObject(object value)
    {
        managedHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object GetLockObject()
    {
        if (managedHandle == null)
        {
            return null;
        }
        return GCHandle.FromIntPtr(new IntPtr(managedHandle)).Target;
    }

    internal static void FreeLockObject()
    {
        if (managedHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(managedHandle)).Free();
            managedHandle = null;
        }
    }
}
