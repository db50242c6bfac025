/*
 * Tests the module's startup and shutdown plumbing: state after first use, the app-domain exit
 * list, how a failed load is reported, and the lock counter around the managed value. The
 * exit-list tests register managed callbacks that write into the shared list ran, then run the
 * list. Tests that touch the list reset it with _initatexit_app_domain so that later tests start
 * clean.
 */
using System;
using System.Collections.Generic;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// Records the order in which exit callbacks fire.
    /// </summary>
    static readonly List<string> ran = new List<string>();

    static void First() => ran.Add("first");

    static void Second() => ran.Add("second");

    /// <summary>
    /// Throws during exit processing, which turns a load failure into a nested failure.
    /// </summary>
    static void Failing() => throw new ArgumentException("at exit");

    [Fact]
    public void InitializedAtFirstUse()
    {
        // Any call into Module1 has already run startup, so it is complete and no longer active.
        Assert.True(Module1.IsInitComplete());
        Assert.False(Module1.IsStartupActive());
        Assert.True(Module1.HasManagedValue());
    }

    [Fact]
    public void AppDomainListRunsLastFirstAndReleasesFacets()
    {
        ran.Clear();
        Module1._AtModuleExit_m(&First);
        Module1._AtModuleExit_m(&Second);
        byte* kept = (byte*)Module1.@new(8u);
        *(int*)&kept[4] = 2;
        Module1.RegisterFacet((std.locale.facet*)kept);
        Module1.RegisterFacet((std.locale.facet*)Module1.@new(8u));
        Module1._app_exit_callback();
        // A second call runs nothing again: ran still holds only two entries, the last registered
        // first.
        Module1._app_exit_callback();
        Assert.Equal(new[] { "second", "first" }, ran);
        Assert.Equal(1, *(int*)&kept[4]);
        Assert.True(Module1.facetListHead == null);
        Module1._initatexit_app_domain();
    }

    [Fact]
    public void FailedLoadGivesModuleLoadException()
    {
        var u = (CrtImplementationDetails.LanguageSupport*)Module1.@new(4u);
        Module1.CreateNativeHandle(u);
        int domains = Module1.initializedDomainCount;
        // Forcing the initializing state makes LoadModule fail; the error comes wrapped, with the
        // handle's text as message, and the domain count is unchanged.
        Module1.__native_startup_state = __enative_startup_state.__initializing;
        var e = Assert.Throws<CrtImplementationDetails.ModuleLoadException>(() => Module1.LoadModule(u));
        Assert.Equal(Module1.GetHandleTarget((ManagedHandle*)u), e.Message);
        Assert.IsType<InvalidOperationException>(e.InnerException);
        Assert.Equal(domains, Module1.initializedDomainCount);
        Module1._initatexit_app_domain();
        // With a throwing exit callback, the cleanup after the failure throws too, and both
        // exceptions are kept in the handler exception.
        Module1._AtModuleExit_m(&Failing);
        var nested = Assert.Throws<CrtImplementationDetails.ModuleLoadExceptionHandlerException>(() => Module1.LoadModule(u));
        Assert.IsType<InvalidOperationException>(nested.InnerException);
        Assert.IsType<ArgumentException>(nested.NestedException);
        Module1.FreeNativeHandle(u);
        Module1.__native_startup_state = __enative_startup_state.__initialized;
        Module1._initatexit_app_domain();
    }

    [Fact]
    public void LockCounts()
    {
        // Each EnsureManagedValue adds one to lockDepth; releasing depth+1 times reaches zero,
        // where the value is gone and the lock cannot be entered, and the last loop rebuilds the
        // previous depth.
        int depth = Module1.lockDepth;
        Module1.EnsureManagedValue();
        Assert.Equal(depth + 1, Module1.lockDepth);
        Assert.True(Module1.TryEnterLock());
        Assert.True(Module1.TryExitLock());
        for (int i = 0; i <= depth; i++)
        {
            Module1.ReleaseLock();
        }
        Assert.False(Module1.HasManagedValue());
        Assert.False(Module1.TryEnterLock());
        for (int i = 0; i < depth; i++)
        {
            Module1.EnsureManagedValue();
        }
        Assert.True(Module1.HasManagedValue());
    }
}
