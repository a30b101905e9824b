// Stand-in for the C/C++ runtime that Module1 calls (operator new and delete, ceil, the
// invalid-parameter handler, exception, start-up, atexit, lock and facet plumbing). It is
// outside code, compiled into ScoringLibrary by ScoringLibrary.csproj as another part of Module1.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using ScoringLibrary;

internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized
}

internal partial class Module1
{
    // ---- memory: operator new / delete -------------------------------------------------------
    // Module1 keeps pointers in 32-bit ints, and (T*)int sign-extends, so every block lies below
    // 2 GiB. Each block is its own anonymous mapping placed with MAP_FIXED_NOREPLACE at a hint;
    // its length sits in a 16-byte header so delete can unmap it. No MAP_32BIT (x86_64 only).

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [DllImport("libc", SetLastError = true)]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    private const int PROT_READ_WRITE = 0x3;
    private const int MAP_PRIVATE_ANONYMOUS = 0x02 | 0x20;
    private const int MAP_FIXED_NOREPLACE = 0x100000;
    private const long LowMemoryStart = 0x10000000;
    private const long LowMemoryEnd = 0x80000000;
    private const int BlockHeader = 16;

    private static readonly object lowMemoryLock = new object();
    private static long lowMemoryHint = LowMemoryStart;

    public unsafe static void* @new(uint size)
    {
        long page = Environment.SystemPageSize;
        long length = (size + BlockHeader + page - 1) / page * page;
        lock (lowMemoryLock)
        {
            // One pass from the hint to 2 GiB, then one from the start back to the hint.
            for (int pass = 0; pass < 2; pass++)
            {
                long end = pass == 0 ? LowMemoryEnd : lowMemoryHint;
                long hint = pass == 0 ? lowMemoryHint : LowMemoryStart;
                while (hint + length <= end)
                {
                    IntPtr block = mmap(new IntPtr(hint), new UIntPtr((ulong)length), PROT_READ_WRITE,
                        MAP_PRIVATE_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, IntPtr.Zero);
                    long address = block.ToInt64();
                    if (address != -1 && address >= LowMemoryStart && address + length <= LowMemoryEnd)
                    {
                        lowMemoryHint = address + length;
                        *(long*)block = length;
                        return (byte*)block + BlockHeader;
                    }

                    // Taken (EEXIST), or a kernel without MAP_FIXED_NOREPLACE put it elsewhere.
                    if (address != -1) munmap(block, new UIntPtr((ulong)length));
                    hint += Math.Max(length, 0x100000);
                }
            }
        }

        throw new OutOfMemoryException("No memory left below 2 GiB.");
    }

    public unsafe static void delete(void* pointer)
    {
        if (pointer == null) return;
        byte* block = (byte*)pointer - BlockHeader;
        munmap((IntPtr)block, new UIntPtr((ulong)*(long*)block));
    }

    // ---- maths and the invalid-parameter handler ----------------------------------------------

    public static double ceil(double x)
    {
        return Math.Ceiling(x);
    }

    public static void _invalid_parameter_noinfo()
    {
        throw new ArgumentException("Invalid parameter passed to a C runtime function.");
    }

    // ---- everything below is plain: exception objects, module start-up, atexit, locks and
    // facets. That plumbing stays in Module1, but no job needs it started and none may
    // call it (Mono aborts when it compiles a method handling delegate*<void>*), so these only
    // let the code compile.

    internal static bool perProcessInitialized;
    internal static bool nativeInitialized;
    internal static bool defaultDomainEntered;
    internal static bool nativeInitializedFromCctor;
    internal static int domainCount;
    internal static unsafe std._Fac_node* facetListHead;
    internal static unsafe delegate*<void>* __onexitbegin_m;
    internal static unsafe delegate*<void>* __onexitend_m;
    internal static uint __exit_list_size;
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static uint __native_vcclrit_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    private static object lockObject;

    public unsafe static void afb(void* p0) { }
    public unsafe static std.exception* ConstructException(std.exception* p0, std.exception* p1) { return p0; }
    public unsafe static std.exception* ConstructException(std.exception* p0, sbyte** p1) { return p0; }
    public unsafe static std.exception* ConstructException(std.exception* p0) { return p0; }
    public unsafe static void DestroyException(std.exception* p0) { }
    public unsafe static std.basic_string* ConstructString(std.basic_string* p0, std.basic_string* p1) { return p0; }
    public unsafe static std.basic_string* ConstructString(std.basic_string* p0, sbyte* p1) { return p0; }
    public unsafe static void DestroyString(std.basic_string* p0) { }
    public unsafe static sbyte* GetStringChars(std.basic_string* p0) { return null; }
    public static int __CxxQueryExceptionSize() { return 0; }
    public unsafe static int __CxxDetectRethrow(void* p0) { return 0; }
    public unsafe static void _CxxThrowException(void* p0, _s__ThrowInfo* p1) { throw new SEHException(); }
    public unsafe static void __CxxUnregisterExceptionObject(void* p0, int p1) { }
    public unsafe static int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3) { return 0; }
    public unsafe static int __CxxRegisterExceptionObject(void* p0, void* p1) { return 0; }
    public unsafe static int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0) { return 0; }
    public static void terminate() { }
    public static void abort() { }
    public static void _amsg_exit(int p0) { }
    public static void Sleep(uint milliseconds) { Thread.Sleep((int)milliseconds); }
    public static void ThrowModuleLoadException(string p0, Exception p1) { }
    public static void ThrowModuleLoadException(string p0) { }
    public static void afi() { }
    public static void ThrowNestedModuleLoadException(Exception p0, Exception p1) { }
    public static void AddUnloadHandler(EventHandler p0) { }
    public static void _cexit() { }
    public unsafe static std.locale.facet* afm(std.locale.facet* p0) { return p0; }
    public static void EnterRuntimeLock(int p0) { }
    public static void ExitRuntimeLock(int p0) { }
    public unsafe static void* _encode_pointer(void* p0) { return p0; }
    public unsafe static void* _decode_pointer(void* p0) { return p0; }
    public unsafe static void* _encoded_null() { return null; }
    internal static bool HasPerProcessInitializers() { return false; }
    internal static bool HasNativeInitializers() { return false; }
    internal static void DefaultDomainInitialize() { }
    internal unsafe static void RunInitializationStages(CrtImplementationDetails.LanguageSupport* p0) { }
    internal static void DefaultDomainUninitialize() { }
    internal unsafe static void DestroyFacetNode(std._Fac_node* p0) { }
    internal static void SetAtExitLock(object value) { lockObject = value; }
    internal static object GetAtExitLock() { return lockObject; }
    internal static void ClearAtExitLock() { lockObject = null; }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }
    internal unsafe static int _atexit_m_appdomain(delegate*<void> p0) { return 0; }
}
