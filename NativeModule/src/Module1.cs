internal unsafe partial class Module1
{
    /// <summary>
    /// Progress marker that ResetVtablesProgress puts back to NotStarted. FixedAddressValueType
    /// keeps this static at one address for its whole lifetime, so a pointer taken to it stays
    /// valid. The same holds for every field below.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress vtablesProgress;
    /// <summary>
    /// Gate for DomainUnload. Interlocked.Exchange sets it to 1, and only the call that saw 0 runs
    /// the teardown. ResetUninitialized clears it to 0, which reopens the gate.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int appDomainUninitializing;
    /// <summary>
    /// Progress marker that ResetNativeProgress puts back to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress nativeProgress;
    /// <summary>
    /// DomainUnload does nothing while this is 0, so teardown through the unload event needs it to
    /// be nonzero first. ResetInitialized writes 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int appDomainInitialized;
    /// <summary>
    /// Progress marker that ResetPerProcessProgress puts back to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress perProcessProgress;
    /// <summary>
    /// Cleared to false by ResetIsDefaultDomain.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool isDefaultDomain;
    /// <summary>
    /// Progress marker that ResetPerAppDomainProgress puts back to NotStarted.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress perAppDomainProgress;
    /// <summary>
    /// End bound of the per-domain exit list, stored as EncodePointer returned it. It must go
    /// through DecodePointer before it is used as an address. _initatexit_app_domain sets it equal
    /// to the begin bound, which marks the list empty.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw form of the GCHandle for the lock object. GetLock turns it back into a GCHandle and
    /// returns null while it is null. SetLock clears it before handing the new object to adh.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* lockHandle;
    /// <summary>
    /// Number of InitializeLock calls not yet matched by ReleaseLockReference. InitializeLock
    /// resets it to 0 when it creates the lock and then adds one. ReleaseLockReference calls adj
    /// when it drops to 0.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockRefCount;
    /// <summary>
    /// Capacity of the per-domain exit list, counted in 4-byte slots rather than bytes. It starts
    /// at 32, and _atexit_helper raises it when it grows the block.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Begin bound of the per-domain exit list, in encoded form. It points at the start of a block
    /// from AllocHGlobal, which _atexit_helper may move with ReAllocHGlobal.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer. _atexit_helper decodes both list bounds before it reads the distance
    /// between them or writes through the end pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* _Ptr);
    /// <summary>
    /// Encodes a pointer so the plain address is not what gets stored. Every bound written by
    /// _initatexit_m, _initatexit_app_domain and _atexit_helper goes through this call.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);
    /// <summary>
    /// Bounded wide copy. p0 is the destination, p1 its size in characters, p2 the source and p3
    /// the most characters to take. The CRT routine terminates the result and reports an error when
    /// the copy plus its terminator does not fit in p1.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncpy_s(char* p0, uint p1, char* p2, uint p3);
    /// <summary>
    /// AllocateAligned calls this when the underlying allocation returned 0. Its own null return
    /// after the call is reached only if this returns.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();
    /// <summary>
    /// Win32 conversion from UTF-16 to a multibyte code page. p0 is the code page, p2 and p3 are
    /// the source and its length, p4 and p5 are the target and its size in bytes, and p6 and p7 are
    /// the default-character options.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
    /// <summary>
    /// Raises the object at p0 as a C++ exception described by the throw information at p1.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
    /// <summary>
    /// Array allocation used by BufferAllocate and WideBufferAllocate. BufferFree and
    /// WideBufferFree release these blocks through deleteArray.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* newArray(uint p0);
    /// <summary>
    /// ExceptionPtrDestroy forwards to this without checks of its own.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);
    /// <summary>
    /// Win32 conversion into UTF-16. With a null target and size 0 it returns the length needed.
    /// Otherwise it returns the characters written, or 0 on failure. Both lengths are int, which is
    /// why WideCharCount and ConvertToWide reject counts above 0x7FFFFFFF.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);
    /// <summary>
    /// Copies the exception data at p0 into p1.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);
    /// <summary>
    /// Takes a narrow, null-terminated message.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void reportNativeError(sbyte* p0);
    /// <summary>
    /// ExceptionPtrCopy zeroes the target before calling this, so the copy starts from an empty
    /// holder.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);
    /// <summary>
    /// Single-argument allocation. Allocate calls it for any size. AllocateBytes and the other
    /// size-switching helpers call it only for requests of 1 to 4095 bytes.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);
    /// <summary>
    /// Sized array release. The overload below takes no size.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void deleteArray(void* p0, uint p1);
    /// <summary>
    /// Unsized array release, used by BufferFree and WideBufferFree on blocks from newArray.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void deleteArray(void* p0);
    /// <summary>
    /// Releases the data held in the exception data record at p0.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);
    /// <summary>
    /// ThisCall passes p0 as the object the method runs on, and the same holds for every ThisCall
    /// import below. The result is marshalled as a single byte, with 0 meaning false.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool IosBaseTest(std.ios_base* p0);
    /// <summary>
    /// Reads the format flags of the stream base at p0 as an int.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int IosBaseFlags(std.ios_base* p0);
    /// <summary>
    /// Width getter. The overload below also takes a new width, p1. Both use a 64-bit count.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long IosBaseWidth(std.ios_base* p0);
    /// <summary>
    /// Shares its entry name with the getter. C# picks this overload when a second argument is
    /// passed.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long IosBaseWidth(std.ios_base* p0, long p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void IosDestroy(std.ch* p0);
    /// <summary>
    /// Both StreamInsert overloads return a stream pointer of the type they receive, so insertions
    /// can be chained. This one takes a pointer value, and the next takes an int.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cl* StreamInsert(std.cl* p0, void* p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cl* StreamInsert(std.cl* p0, int p1);
    /// <summary>
    /// DestroyStringStream calls this on the part 104 bytes into the string stream, after xg has
    /// run on the same address.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StreamBaseDestroy(std.cn* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StreamBufferDestroy(std.cz* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ch* IosInit(std.ch* p0, std.cz* p1, int p2);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cn* StreamBaseCreate(std.cn* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte StreamFill(std.cn* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cz* StreamRdbuf(std.cn* p0);
    /// <summary>
    /// p2 is marshalled as a single byte.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StreamSetState(std.cn* p0, int p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferEpptr(std.cz* p0);
    /// <summary>
    /// Sets all three get-area pointers at once: the start, the current position and the end, in
    /// that order.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BufferSetg(std.cz* p0, sbyte* p1, sbyte* p2, sbyte* p3);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferEgptr(std.cz* p0);
    /// <summary>
    /// Put-area setter that takes three pointers. BufferSetp below takes only two.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BufferSetpWithNext(std.cz* p0, sbyte* p1, sbyte* p2, sbyte* p3);
    /// <summary>
    /// PutBackChar calls this with -1 to move the read position back by one character.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BufferGbump(std.cz* p0, int p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferPbase(std.cz* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferPptr(std.cz* p0);
    /// <summary>
    /// PutBackChar reads the current read position here, both before and after stepping back.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferGptr(std.cz* p0);
    /// <summary>
    /// Start of the get area. PutBackChar refuses to put back when the read position is already
    /// here, since there is no earlier slot.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferEback(std.cz* p0);
    /// <summary>
    /// SwapStream calls this first, before swapping the buffers that sit 24 bytes into each stream.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void IosSwap(std.ch* p0, std.ch* p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cl* OstreamFlush(std.cl* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void OstreamOsfx(std.cl* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cl* StreamTie(std.cn* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BufferSetp(std.cz* p0, sbyte* p1, sbyte* p2);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cz* BufferCreate(std.cz* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* BufferEnd(std.cz* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int BufferPutChar(std.cz* p0, sbyte p1);
    /// <summary>
    /// SwapBuffer calls this, then swaps the two fields at offsets 56 and 60 itself.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void BufferSwap(std.cz* p0, std.cz* p1);
    /// <summary>
    /// Both the count and the return value are 64-bit.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long BufferWrite(std.cz* p0, sbyte* p1, long p2);
    /// <summary>
    /// Win32 call that returns the thread that created window p0. When p1 is not null, it also
    /// stores that window's process id through p1.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetWindowThreadProcessId(HWND__* p0, uint* p1);
    /// <summary>
    /// Id of the process this code runs in.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetCurrentProcessId();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void StringTidy(std.bw* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();
    /// <summary>
    /// There is no DllImport here. MethodImplOptions.Unmanaged with PreserveSig marks the body as
    /// native code in this same image, as for the other imports written this way.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void NativeInit();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void NativeTerm();
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    /// <summary>
    /// The result is marshalled as a single byte.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern bool NativeCheck();
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    /// <summary>
    /// Byte copy that handles overlapping ranges. MoveChars and the handle copy helpers rely on it,
    /// so their source and target ranges may overlap.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();
    /// <summary>
    /// CRT cleanup that does not end the process. UninitializeDefaultDomain calls it only while rg
    /// is set.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();
    /// <summary>
    /// Pauses the calling thread for p0 milliseconds.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void abort();
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    /// <summary>
    /// FilterCppException writes the exception context through the slot this returns.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception_context();
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    /// <summary>
    /// FilterCppException writes the exception record through the slot this returns, before it
    /// calls terminate.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception();
    /// <summary>
    /// Placement form: returns _Where as given, allocates nothing and ignores the size. The third
    /// argument only selects this overload, and the other placement overloads here behave the same.
    /// </summary>
    internal static unsafe void* @new(uint __unnamed000, void* _Where, c.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, d.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, l.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    internal static unsafe void* @new(uint _Size, void* _Where)
    {
        return _Where;
    }
    internal static unsafe void ExceptionPtrDestroy(std.exception_ptr* p)
    {
        __ExceptionPtrDestroy(p);
    }
    /// <summary>
    /// The target is treated as two 4-byte words, 8 bytes in all. Both are zeroed so that
    /// __ExceptionPtrCopy starts from an empty holder. Returns p so calls can be chained.
    /// </summary>
    internal static unsafe std.exception_ptr* ExceptionPtrCopy(std.exception_ptr* p, std.exception_ptr* _Rhs)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        __ExceptionPtrCopy(p, _Rhs);
        return p;
    }
    /// <summary>
    /// Returns 2147483647.
    /// </summary>
    internal static int IntMax()
    {
        return int.MaxValue;
    }
    internal static unsafe void* Allocate(uint _Bytes)
    {
        return @new(_Bytes);
    }
    /// <summary>
    /// Orphaning, proxy swapping and proxy allocation keep no bookkeeping for this container base,
    /// so these three methods have empty bodies.
    /// </summary>
    internal static unsafe void ContainerOrphanAll(std._Container_base0* p)
    {
    }
    internal static unsafe void ContainerSwapProxy(std._Container_base0* p, std._Container_base0* A_0)
    {
    }
    internal static unsafe void ContainerAllocProxy(std._Container_base0* p, std._Fake_allocator* A_0)
    {
    }
    /// <summary>
    /// The copy shares the first word of _Right. The word at offset 4 starts at 0 instead of being
    /// copied.
    /// </summary>
    internal static unsafe std._Iterator_base12* IteratorBaseCopy(std._Iterator_base12* p, std._Iterator_base12* _Right)
    {
        *(int*)((nint)p + 4) = 0;
        *(int*)p = *(int*)_Right;
        return p;
    }
    /// <summary>
    /// Assignment copies only the first word. The word at offset 4 keeps its current value.
    /// </summary>
    internal static unsafe std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* p, std._Iterator_base12* _Right)
    {
        *(int*)p = *(int*)_Right;
        return p;
    }
    /// <summary>
    /// Creating and releasing the fake proxy do no work. Creation just returns p.
    /// </summary>
    internal static unsafe std._Fake_proxy_ptr_impl* FakeProxyCreate(std._Fake_proxy_ptr_impl* p, std._Fake_allocator* A_0, std._Container_base0* A_1)
    {
        return p;
    }
    internal static unsafe void FakeProxyRelease(std._Fake_proxy_ptr_impl* p)
    {
    }
    /// <summary>
    /// Gives the buffer size, in wide characters, that ConvertToWide needs as its _size argument.
    /// For example, 5 input bytes that each map to one character make the length query return 5, so
    /// the result is 6.
    /// </summary>
    internal static unsafe uint WideCharCount(sbyte* _str, uint _count)
    {
        // MultiByteToWideChar takes an int length, so counts above INT_MAX are refused before the
        // cast.
        if (_count > 0x7FFFFFFF)
        {
            throw new System.ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }

        // Passing a null destination and size 0 only asks for the needed length in code page 3.
        // Nothing is written.
        uint _tgt_size = (uint)MultiByteToWideChar(
            3u,
            0,
            _str,
            (int)(_count),
            null,
            0);

        // A result of 0 counts as failure only for non-empty input. An empty input legitimately
        // needs 0 characters.
        if (_tgt_size == 0 && _count != 0)
        {
            throw new System.ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        }

        // One is added for the terminating null that ConvertToWide appends.
        return _tgt_size + 1;
    }
    /// <summary>
    /// Converts _count bytes from _src into _dest and terminates the result. _size is the buffer
    /// size in characters including the terminator, as WideCharCount computes it. For example,
    /// "abc" with _count 3 and _size 4 converts 3 characters, and since 3 is below 4 the terminator
    /// goes at index 3. With _size 3 the result 3 is not below 3, so the method throws.
    /// </summary>
    internal static unsafe void ConvertToWide(char* _dest, uint _size, sbyte* _src, uint _count)
    {
        // Both counts are checked before either is cast to int, so a value above 0x7FFFFFFF never
        // turns negative.
        if (_size <= 0x7FFFFFFF && _count <= 0x7FFFFFFF)
        {
            // _count excludes any terminator in the source, so the converted text has none, and
            // one is written below.
            uint _chars_converted = (uint)MultiByteToWideChar(
                3u,
                0,
                _src,
                (int)(_count),
                _dest,
                (int)(_size));

            // The terminator must fit inside the buffer. A result of 0 is accepted only when the
            // buffer holds just the terminator, which is the empty-input case.
            if (_chars_converted < _size && (_chars_converted != 0 || _size == 1))
            {
                _dest[_chars_converted] = (char)'\0';
            }
            else
            {
                throw new System.ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
            }
        }
        else
        {
            throw new System.ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }
    }

    /// <summary>
    /// The source may be any length, but the copy succeeds only if it fits in destSize characters
    /// with its terminator. GetOrderSend cuts its strings before calling so that they do.
    /// </summary>
    internal static unsafe void CopyString(string src, char* dest, int destSize)
    {
        var _context = new msclr.interop.marshal_context();
        try
        {
            // The pointer returned by afo is used only inside this try block. The context is
            // disposed in finally, after the copy is done.
            var src_str = _context.afo(src);
            // Copies at most the source length. The destination size must include room for the
            // terminator.
            wcsncpy_s(dest, (uint)destSize, src_str, (uint)src.Length);
        }
        finally
        {
            if (_context != null)
            {
                ((System.IDisposable)_context).Dispose();
            }
        }
    }

    /// <summary>
    /// GetLogMessage calls this with a destSize of 255, so a message of at most 254 characters fits
    /// along with its terminator.
    /// </summary>
    internal static unsafe void CopyString(char* src, char* dest, int srcSize, int destSize)
    {
        // srcSize is not used. The copy limit is the destination size, so the source must be
        // terminated within it.
        wcsncpy_s(dest, (uint)destSize, src, (uint)destSize);
    }
    /// <summary>
    /// Converts to whole seconds since MarshalTools.Epoch. For example, 90.7 seconds after the
    /// epoch gives 90, and 90.7 seconds before it gives -90, because the cast cuts toward zero.
    /// </summary>
    internal static long DateTimeToMetaTime(System.DateTime dt)
    {
        // DateTime.MinValue stands for "no time" and is sent as 0.
        if (dt == System.DateTime.MinValue)
            return 0;
        else
        {
            System.TimeSpan diff = dt - MarshalTools.Epoch;
            // Any fraction of a second is truncated by the cast to long.
            return (long)diff.TotalSeconds;
        }
    }
    /// <summary>
    /// Reverses DateTimeToMetaTime, but not exactly. A 0 comes back as the epoch itself rather than
    /// DateTime.MinValue, and fractions dropped there are not restored.
    /// </summary>
    internal static System.DateTime MetaTimeToDateTime(int metaTime)
    {
        return MarshalTools.Epoch.AddSeconds(metaTime);
    }
    /// <summary>
    /// The same conversion for a 64-bit count of seconds, the width that DateTimeToMetaTime
    /// returns.
    /// </summary>
    internal static System.DateTime MetaTimeToDateTime(long metaTime)
    {
        return MarshalTools.Epoch.AddSeconds(metaTime);
    }
    /// <summary>
    /// Reads count 64-bit values. A count of 0 gives an empty array without reading elements, and a
    /// negative count makes the array creation throw.
    /// </summary>
    internal static unsafe System.DateTime[] MarshalDateTimes(int count, long* elements)
    {
        System.DateTime[] returnValue = new System.DateTime[count];

        for (int i = 0; i < count; i++)
        {
            // Times are seconds since MarshalTools.Epoch. 0 maps to the epoch itself.
            returnValue[i] = MarshalTools.Epoch.AddSeconds(elements[i]);
        }
        return returnValue;
    }
    /// <summary>
    /// Builds one string per 256-byte slot, converting each with AnsiToString. A count of 0 gives
    /// an empty array and reads nothing.
    /// </summary>
    internal static unsafe string[] MarshalAnsiStrings(int count, AnsiMqlStrWrapper* elements)
    {
        string[] returnValue = new string[count];
        AnsiMqlStrWrapper* element = elements;
        for (int i = 0; i < count; i++)
        {
            returnValue[i] = AnsiToString((a.ho*)element);
            // Each element has a fixed 256-byte stride regardless of the string's length. The
            // strings must be null-terminated within that slot.
            element = (AnsiMqlStrWrapper*)((nint)element + 256);
        }
        return returnValue;
    }
    /// <summary>
    /// Hands the buffer to the caller and leaves the holder null, so the holder no longer owns the
    /// block.
    /// </summary>
    internal static unsafe sbyte* BufferRelease(msclr.interop.details.hm* p)
    {
        sbyte* s = *(sbyte**)p;
        *(sbyte**)p = null;
        return s;
    }
    /// <summary>
    /// Returns the buffer without giving up ownership, unlike BufferRelease.
    /// </summary>
    internal static unsafe sbyte* BufferGet(msclr.interop.details.hm* p)
    {
        return *(sbyte**)p;
    }
    internal static unsafe void BufferFree(msclr.interop.details.hm* p)
    {
        deleteArray(*(void**)p);
    }
    /// <summary>
    /// The first word of the holder receives the block from newArray. Here _size is in bytes, while
    /// WideBufferAllocate takes characters.
    /// </summary>
    internal static unsafe msclr.interop.details.hm* BufferAllocate(msclr.interop.details.hm* p, uint _size)
    {
        *(void**)p = newArray(_size);
        return p;
    }
    internal static unsafe char* WideBufferGet(msclr.interop.details.hn* p)
    {
        return *(char**)p;
    }
    internal static unsafe void WideBufferFree(msclr.interop.details.hn* p)
    {
        deleteArray(*(void**)p);
    }
    /// <summary>
    /// For example, a _size of 10 asks newArray for 20 bytes.
    /// </summary>
    internal static unsafe msclr.interop.details.hn* WideBufferAllocate(msclr.interop.details.hn* p, uint _size)
    {
        uint _wide_size;
        if (_size <= 0x7FFFFFFFU)
        {
            // The size is counted in wide characters, at 2 bytes each. Anything over 0x7FFFFFFF
            // would overflow, so it saturates to 0xFFFFFFFF instead of wrapping.
            _wide_size = _size * 2U;
        }
        else
        {
            _wide_size = 0xFFFFFFFFU;
        }
        *(void**)p = newArray(_wide_size);
        return p;
    }
    internal static unsafe void DestroyStringValue(std.dl* p)
    {
    }
    internal static unsafe void DestroyStringData(std.dq* p)
    {
    }
    /// <summary>
    /// The string's own address is returned as its allocator address. The const variant below does
    /// the same.
    /// </summary>
    internal static unsafe std.dw* GetStringAllocator(std.bw* p)
    {
        return (std.dw*)p;
    }
    internal static unsafe std.dw* GetStringAllocatorConst(std.bw* p)
    {
        return (std.dw*)p;
    }
    internal static unsafe void DestroyStringBuffer(std.dq._Bxty* p)
    {
    }
    internal static unsafe std.dw* CopyAllocator(std.dw* p, std.dw* _Al)
    {
        return p;
    }
    /// <summary>
    /// Counts the bytes up to the first null. An empty string gives 0.
    /// </summary>
    internal static unsafe uint CharLength(sbyte* _First)
    {
        // _Next walks forward from the first byte. The difference between the two pointers is the
        // length.
        sbyte* _Next = _First;

        // Checking the first byte before the loop keeps an empty string at length 0. Without it,
        // the do loop would step past the terminator.
        if (0 != *_First)
        {
            do
            {
                _Next += 1;
            } while (0 != *_Next);
        }

        // For "abc", _Next stops on the terminator at offset 3, so the result is 3.
        return (uint)(_Next - _First);
    }
    internal static unsafe std.dw* AllocatorCopy(std.dw* p, std.dw* A_0)
    {
        return p;
    }
    /// <summary>
    /// Uses the same reinterpretation as GetStringAllocator, applied to the value part.
    /// </summary>
    internal static unsafe std.dw* GetValueAllocator(std.dl* p)
    {
        return (std.dw*)p;
    }
    internal static unsafe std.dw* GetValueAllocatorConst(std.dl* p)
    {
        return (std.dw*)p;
    }
    internal static unsafe void StringSwapProxy(std.bw* p, std.bw* _Right)
    {
    }
    internal static unsafe void CreateStringBuffer(std.dq._Bxty* p)
    {
    }
    internal static unsafe void CreateStringData(std.dq* p)
    {
    }
    internal static unsafe bool IsLargeString(std.dq* p)
    {
        // The string is on the heap once its capacity, at offset 20, exceeds the 15-character
        // inline buffer.
        return *(uint*)((nint)p + 20) > 15u;
    }
    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }
    /// <summary>
    /// When the values are equal, the left pointer is returned.
    /// </summary>
    internal static unsafe uint* MaxOf(uint* _Left, uint* _Right)
    {
        return *_Left >= *_Right ? _Left : _Right;
    }
    /// <summary>
    /// Scans for the terminating byte, then passes the start and the byte count to tq. A null
    /// pointer gives null without any scan.
    /// </summary>
    internal static unsafe string AnsiToString(a.ho* _from_object)
    {
        if (_from_object == null)
        {
            return null;
        }
        else
        {
            a.ho* _p = _from_object;
            // The terminator is not counted, so an empty string gives a length of 0.
            if (0 != *(sbyte*)_from_object)
            {
                do
                {
                    _p = (a.ho*)((nint)_p + 1);
                } while (0 != *(sbyte*)_p);
            }

            // The length is a pointer difference in bytes, so a multibyte character counts as more
            // than one.
            int _size = (int)((nint)_p - (nint)_from_object);
            return tq((sbyte*)_from_object, (uint)_size);
        }
    }
    /// <summary>
    /// When the values are equal, the left pointer is returned, the same tie rule as MaxOf.
    /// </summary>
    internal static unsafe uint* MinOf(uint* _Left, uint* _Right)
    {
        return *_Right >= *_Left ? _Left : _Right;
    }
    internal static uint ConvertLength(uint _Len)
    {
        return _Len;
    }
    internal static unsafe std.dw* ForwardAllocator(std.dw* _Arg)
    {
        return _Arg;
    }
    internal static unsafe std.dq* MoveStringData(std.dq* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Copies the pointer as a 4-byte int, which assumes 32-bit pointers. StorePointer does the
    /// same.
    /// </summary>
    internal static unsafe void ConstructPointer(sbyte** _Obj, sbyte** p)
    {
        *(int*)_Obj = *(int*)p;
    }
    internal static unsafe sbyte* UnfancyPointer(sbyte* _Ptr)
    {
        return _Ptr;
    }
    internal static unsafe void DestroyPointer(sbyte** _Obj)
    {
    }
    internal static unsafe std.du* CopyStringIterator(std.du* p, std.du* A_0)
    {
        return p;
    }
    /// <summary>
    /// The string limit of 0x7FFFFFFF characters is the smaller of the two limits, since
    /// AllocatorMaxSize returns uint.MaxValue.
    /// </summary>
    internal static unsafe uint StringMaxSize(std.bw* p)
    {
        return 0x7FFFFFFF;
    }
    internal static unsafe std.dw* AllocatorCreate(std.dw* p)
    {
        return p;
    }
    internal static unsafe uint AllocatorMaxSize(std.dw* A_0)
    {
        return uint.MaxValue;
    }
    /// <summary>
    /// Same scan as AnsiToString, for a plain byte pointer. The first argument only selects this
    /// overload.
    /// </summary>
    internal static unsafe string MarshalAsString(std.hl __unnamed000, sbyte* _from_object)
    {
        if (_from_object == null)
        {
            return null;
        }

        var _p = _from_object;

        if (0 != *_from_object)
        {
            do
            {
                _p += 1;
            } while (0 != *_p);
        }

        int _size = (int)(_p - _from_object);
        return tq(_from_object, (uint)_size);
    }
    internal static unsafe std.dw* ForwardAllocatorRef(std.dw* _Arg)
    {
        return _Arg;
    }
    internal static unsafe sbyte* AllocateForCapacity(std.dw* _Al, uint* _Capacity)
    {
        *_Capacity += 1;
        uint _Bytes = *_Capacity;
        void* t;
        // Requests of 4096 bytes or more use the 32-byte aligned path. Zero bytes yields null with
        // no allocation.
        if (_Bytes >= 0x1000)
        {
            t = AllocateAligned(_Bytes);
        }
        else if (0U != _Bytes)
        {
            t = @new(_Bytes);
        }
        else
        {
            t = null;
        }
        *_Capacity -= 1;
        return (sbyte*)t;
    }
    internal static unsafe void StorePointer(sbyte** _Obj, sbyte** p)
    {
        *(int*)_Obj = *(int*)p;
    }
    internal static unsafe sbyte** ForwardPointer(sbyte** _Val)
    {
        return _Val;
    }
    internal static unsafe sbyte** MovePointer(sbyte** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Same size switch as AllocateForCapacity, but without the extra terminator byte: *_Count
    /// bytes are requested as given.
    /// </summary>
    internal static unsafe sbyte* AllocateCount(std.dw* _Al, uint* _Count)
    {
        uint _Bytes = *_Count;
        void* t;
        if (_Bytes >= 0x1000)
        {
            t = AllocateAligned(_Bytes);
        }
        else if (0U != _Bytes)
        {
            t = @new(_Bytes);
        }
        else
        {
            t = null;
        }
        return (sbyte*)t;
    }
    internal static unsafe sbyte** ForwardPointerRef(sbyte** _Arg)
    {
        return _Arg;
    }
    internal static unsafe sbyte* AllocateChars(std.dw* p, uint _Count)
    {
        void* s;
        if (_Count >= 0x1000)
        {
            s = AllocateAligned(_Count);
        }
        else if (0U != _Count)
        {
            s = @new(_Count);
        }
        else
        {
            s = null;
        }
        return (sbyte*)s;
    }
    internal static unsafe void* AllocateBytes(uint _Bytes)
    {
        if (_Bytes >= 0x1000)
        {
            return AllocateAligned(_Bytes);
        }
        else if (0U != _Bytes)
        {
            return @new(_Bytes);
        }
        return null;
    }
    /// <summary>
    /// Each element is one byte, so the byte count equals the element count.
    /// </summary>
    internal static uint ElementBytes(uint _Count)
    {
        return _Count;
    }
    internal static unsafe void* AllocateAligned(uint _Bytes)
    {
        uint _Ptr;
        void* s;
        // The 35 extra bytes allow up to 31 for reaching the boundary plus 4 for the saved
        // pointer. Since the result is at most the raw pointer plus 35, the _Bytes that follow it
        // end within the raw block of t bytes.
        uint t = _Bytes + 0x23;

        // If the sum wraps around, it is not larger than the request, so the overflow path is
        // taken before any allocation.
        if (t <= _Bytes)
        {
            sx();
        }

        // The cast to uint assumes 32-bit pointers, the same layout as the 4-byte offsets used
        // throughout this file.
        _Ptr = (uint)@new(t);
        if (0U != _Ptr)
        {
            // Adds 35 bytes and rounds down to a multiple of 32. This leaves at least 4 bytes
            // below the result to hold the raw pointer. For example, raw 0x1004 plus 0x23 is
            // 0x1027, which masks to 0x1020, and the raw pointer is stored at 0x101C.
            s = (void*)((_Ptr + 0x23) & 0xFFFFFFE0);
            *(int*)((nint)s + (-4)) = (int)_Ptr;
            return s;
        }

        // Reached only when @new returned 0.
        _invalid_parameter_noinfo_noreturn();
        return null;
    }
    internal static unsafe void* @new(uint __unnamed000, void* _Where, k.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
    /// <summary>
    /// The first word receives p, and the 12 bytes from offset 4 are zeroed. That is the same
    /// three-word empty state that CreateWindowList gives a window list.
    /// </summary>
    internal static unsafe PlatformControl.EnumWindowsCallbackArgs* CreateEnumArgs(PlatformControl.EnumWindowsCallbackArgs* s, uint p)
    {
        *(uint*)s = p;
        std.iq* p_2 = (std.iq*)((nint)s + 4);
        *(int*)p_2 = 0;
        *(int*)((nint)p_2 + 4) = 0;
        *(int*)((nint)p_2 + 8) = 0;
        return s;
    }
    /// <summary>
    /// Passes the list that CreateEnumArgs placed at offset 4 to ya.
    /// </summary>
    internal static unsafe void DestroyEnumArgs(PlatformControl.EnumWindowsCallbackArgs* p)
    {
        ya((std.iq*)((nint)p + 4));
    }
    internal static bool AlwaysTrue()
    {
        return true;
    }
    /// <summary>
    /// Forwards to the managed bridge and returns its result unchanged.
    /// </summary>
    internal static int CheckDotnet8()
    {
        return SmartOrders.Bridge.CheckDotnet8();
    }
    /// <summary>
    /// Both calls work on the part 104 bytes into the stream, with xg first and StreamBaseDestroy
    /// after it.
    /// </summary>
    internal static unsafe void DestroyStringStream(std.gr* p)
    {
        std.gr* s = (std.gr*)((nint)p + 104);
        xg(s);
        StreamBaseDestroy((std.cn*)s);
    }
    /// <summary>
    /// Converts the instrument name and forwards every other value unchanged. A null name stays
    /// null instead of becoming an empty string.
    /// </summary>
    internal static unsafe void UpdateInstrument(char* instrument, int digits, double point, double lotSize,
        double lowDayPrice, double highDayPrice, double tickValue, double swapLong, double swapShort, double margin, double minLots)
    {
        string _instrument;
        if (instrument == null)
        {
            _instrument = null;
        }
        else
        {
            // new string(char*) reads up to the first null character, so the name must be
            // terminated.
            _instrument = new string(instrument);
        }

        SmartOrders.Bridge.UpdateInstrument(_instrument, digits, point, lotSize, lowDayPrice, highDayPrice, tickValue, swapLong, swapShort, margin, minLots);
    }
    /// <summary>
    /// Copies each native array into a managed one and passes them all to TryUpdateOrders. Every
    /// pointer must hold orderCount elements, and symbols must be laid out in 256-byte slots. A
    /// count of 0 gives empty arrays and reads no pointer.
    /// </summary>
    internal static unsafe void UpdateOrders(int orderCount, AnsiMqlStrWrapper* symbols, int* orders, int* types,
        double* lots, double* openPrices, double* sls, double* tps, double* closePrices, double* profits, int* pipProfits,
        double* commissions, double* swaps, long* openTimes)
    {
        // Order ids are copied first. A negative orderCount makes this first array creation throw,
        // so no other array is read.
        int[] _orders = MarshalInts(orderCount, orders);
        System.DateTime[] _openTimes;
        int[] _pipProfits;
        double[] _swaps;
        double[] _commissions;
        double[] _profits;
        double[] _closePrices;
        double[] _tps;
        double[] _sls;
        double[] _openPrices;
        double[] _lots;
        int[] _types;
        string[] _symbols = MarshalAnsiStrings(orderCount, symbols);
        _types = MarshalInts(orderCount, types);
        _lots = MarshalDoubles(orderCount, lots);
        _openPrices = MarshalDoubles(orderCount, openPrices);
        _sls = MarshalDoubles(orderCount, sls);
        _tps = MarshalDoubles(orderCount, tps);
        _closePrices = MarshalDoubles(orderCount, closePrices);
        _profits = MarshalDoubles(orderCount, profits);
        _commissions = MarshalDoubles(orderCount, commissions);
        _swaps = MarshalDoubles(orderCount, swaps);
        _pipProfits = MarshalInts(orderCount, pipProfits);
        // Open times are seconds since MarshalTools.Epoch. A 0 becomes the epoch itself, not
        // DateTime.MinValue.
        _openTimes = MarshalDateTimes(orderCount, openTimes);
        SmartOrders.Bridge.TryUpdateOrders(_orders, _symbols, _types, _lots, _openPrices, _sls, _tps, _closePrices,
            _profits, _pipProfits, _commissions, _swaps, _openTimes);
    }
    /// <summary>
    /// Converts the instrument name, keeping null as null, and forwards the prices unchanged.
    /// </summary>
    internal static unsafe void UpdatePrice(char* instrument, double bidPrice, double askPrice, double spread, double marginRequired)
    {
        string _instrument;
        if (instrument == null)
        {
            _instrument = null;
        }
        else
        {
            _instrument = new string(instrument);
        }

        SmartOrders.Bridge.UpdatePrice(_instrument, bidPrice, askPrice, spread, marginRequired);
    }
    /// <summary>
    /// Copies one pending message into str and returns 1. When there is none, it returns 0 and
    /// leaves str untouched. str must hold 255 characters.
    /// </summary>
    internal static unsafe int GetLogMessage(char* str)
    {
        string logMessage = SmartOrders.Bridge.GetLogMessage();
        if (logMessage == null)
        {
            // A return of 0 tells the caller there is no message pending. A return of 1 means str
            // was filled.
            return 0;
        }

        // Messages are cut to 254 characters so that they and the terminator fit in the caller's
        // 255-character buffer.
        if (logMessage.Length >= 255)
        {
            // For example, a 300-character message is cut to 254 characters, which with the
            // terminator fill the 255-character buffer.
            logMessage = logMessage.Substring(0, 254);
        }

        var _context = new msclr.interop.marshal_context();
        try
        {
            // The char* overload is used, so 255 is both the buffer size and the most characters
            // copied. The cut above makes sure the terminator fits.
            CopyString(_context.afo(logMessage), str, logMessage.Length, 255);
        }
        finally
        {
            if (_context != null)
            {
                ((System.IDisposable)_context).Dispose();
            }
        }

        return 1;
    }
    /// <summary>
    /// Returns 1 after filling every output, or 0 with nothing written when no order is queued.
    /// instrumentName must hold 50 characters and comment must hold 100.
    /// </summary>
    internal static unsafe int GetOrderSend(char* hostInstrument, int* orderId, char* instrumentName,
        int* cmd, double* volume, double* price, int* slippage, double* stopLoss, double* takeProfit, int* slTpUnit,
        char* comment, int* magicNumber, long* expiration)
    {
        string _hostInstrument;
        if (hostInstrument == null)
        {
            _hostInstrument = null;
        }
        else
        {
            _hostInstrument = new string(hostInstrument);
        }

        bool waitForQueue = false;
        bool _waitForQueue;
        // A null host instrument is not equal to Empty, so it does not wait. Only an empty string
        // makes the call wait for the queue.
        if (_hostInstrument != System.String.Empty)
        {
            _waitForQueue = waitForQueue;
        }
        else
        {
            _waitForQueue = true;
        }
        // From here on, waitForQueue is true only when the host instrument is the empty string.
        waitForQueue = _waitForQueue;

        // The instrument, which may be null, and the wait choice go to the bridge. A null result
        // means there is no order.
        SmartOrders.MT4.OrderSendData data = SmartOrders.Bridge.GetOrderSend(_hostInstrument, waitForQueue);
        if (data == null)
        {
            return 0;
        }

        string _commentStr = data.Comment;
        string _instrumentStr = data.InstrumentName;
        // Instrument names are kept below 50 characters so they fit the caller's 50-character
        // buffer with its terminator.
        if (_instrumentStr.Length >= 50)
        {
            // For example, a 60-character name is cut to 49 characters, which leaves room for the
            // terminator.
            _instrumentStr = _instrumentStr.Substring(0, 49);
        }

        // Comments are cut to 98 characters. The appended null brings the copy within the
        // destination size of 100.
        if (_commentStr != null && _commentStr.Length > 98)
        {
            _commentStr = _commentStr.Substring(0, 98);
        }

        *orderId = data.CommandId;
        // CopyString writes at most 49 characters plus a terminator into the 50-character field.
        CopyString(_instrumentStr, instrumentName, 50);
        *cmd = (int)data.Command;
        *volume = (double)data.Volume;
        *price = (double)data.Price;
        *slippage = data.Slippage;
        *stopLoss = (double)data.StopLoss;
        *takeProfit = (double)data.TakeProfit;
        *slTpUnit = (int)data.SlTpUnit;
        if (_commentStr != null)
        {
            CopyString(_commentStr + "\0", comment, 99 + 1);
        }
        else
        {
            // With no comment, an empty terminated string is written so the caller never reads
            // stale text.
            CopyString("\0", comment, 0 + 1);
        }
        *magicNumber = data.MagicNumber;
        *expiration = DateTimeToMetaTime(data.Expiration);
        return 1;
    }
    /// <summary>
    /// Only the command id is passed back. A return of 0 means nothing is queued, and *orderId is
    /// left as it was.
    /// </summary>
    internal static unsafe int GetCloseAll(int* orderId)
    {
        SmartOrders.MT4.BridgeCommandData data = SmartOrders.Bridge.GetCloseAll();
        if (data == null)
        {
            return 0;
        }

        *orderId = data.CommandId;
        return 1;
    }
    /// <summary>
    /// The instrument name is copied into a 50-character field without being cut, so it must be
    /// shorter than 50 characters to fit with its terminator.
    /// </summary>
    internal static unsafe int GetCloseAllForInstrument(int* orderId, char* instrumentName)
    {
        SmartOrders.MT4.CloseAllData data = SmartOrders.Bridge.GetCloseAllForInstrument();
        if (data == null)
        {
            return 0;
        }

        // A command without an instrument is reported as "nothing queued". The order id is then
        // left unwritten.
        if (data.Instrument == null)
        {
            return 0;
        }

        *orderId = data.CommandId;
        CopyString(data.Instrument, instrumentName, 50);
        return 1;
    }
    /// <summary>
    /// Follows the same pattern as GetCloseAll: 1 with the command id written, or 0 with nothing
    /// written.
    /// </summary>
    internal static unsafe int GetDeleteAll(int* orderId)
    {
        SmartOrders.MT4.BridgeCommandData data = SmartOrders.Bridge.GetDeleteAll();
        if (data == null)
        {
            return 0;
        }

        *orderId = data.CommandId;
        return 1;
    }
    /// <summary>
    /// Follows the same rules as GetCloseAllForInstrument, including the 50-character field for the
    /// name.
    /// </summary>
    internal static unsafe int GetDeleteAllForInstrument(int* orderId, char* instrumentName)
    {
        SmartOrders.MT4.DeleteAllData data = SmartOrders.Bridge.GetDeleteAllForInstrument();
        if (data == null)
        {
            return 0;
        }

        // With no instrument this returns 0, the same as when nothing is queued.
        if (data.Instrument == null)
        {
            return 0;
        }

        *orderId = data.CommandId;
        CopyString(data.Instrument, instrumentName, 50);
        return 1;
    }
    /// <summary>
    /// Uses the same empty-string rule as GetOrderSend. Only an empty host instrument waits for the
    /// queue, while null or any name does not.
    /// </summary>
    internal static unsafe int GetCloseOrder(char* hostInstrument, int* commandId, int* order, double* volume)
    {
        string _hostInstrument;
        if (hostInstrument == null)
        {
            _hostInstrument = null;
        }
        else
        {
            _hostInstrument = new string(hostInstrument);
        }

        bool waitForQueue = false;
        bool _waitForQueue;
        if (_hostInstrument != System.String.Empty)
        {
            _waitForQueue = waitForQueue;
        }
        else
        {
            _waitForQueue = true;
        }
        waitForQueue = _waitForQueue;

        // The outputs are written only when the bridge returns a command.
        SmartOrders.MT4.CloseOrderData data = SmartOrders.Bridge.GetCloseOrder(_hostInstrument, waitForQueue);
        if (data == null)
        {
            return 0;
        }

        *commandId = data.CommandId;
        *order = data.Order;
        *volume = data.Volume;
        return 1;
    }
    /// <summary>
    /// Has the same wait rule and return codes as GetCloseOrder. On success, all five outputs are
    /// written.
    /// </summary>
    internal static unsafe int GetModifyOrder(char* hostInstrument, int* commandId, int* order,
        double* openPrice, double* stopLoss, double* takeProfit)
    {
        string _hostInstrument;
        if (hostInstrument == null)
        {
            _hostInstrument = null;
        }
        else
        {
            _hostInstrument = new string(hostInstrument);
        }

        bool waitForQueue = false;
        bool _waitForQueue;
        if (_hostInstrument != System.String.Empty)
        {
            _waitForQueue = waitForQueue;
        }
        else
        {
            _waitForQueue = true;
        }
        waitForQueue = _waitForQueue;

        SmartOrders.MT4.ModifyOrderData data = SmartOrders.Bridge.GetModifyOrder(_hostInstrument, waitForQueue);
        if (data == null)
        {
            return 0;
        }

        *commandId = data.CommandId;
        *order = data.Order;
        *openPrice = data.OpenPrice;
        *stopLoss = data.StopLoss;
        *takeProfit = data.TakeProfit;
        return 1;
    }
    /// <summary>
    /// Converts the instrument name, keeping null as null, and forwards the totals and balance
    /// unchanged.
    /// </summary>
    internal static unsafe void UpdateAggregation(char* instrumentName, double totalPosition, double totalPL,
        double totalPLWithCommission, double totalPipsPL, double totalPipsPLWithCommission, double totalAverage, double balance)
    {
        string _instrumentName;
        if (instrumentName == null)
        {
            _instrumentName = null;
        }
        else
        {
            _instrumentName = new string(instrumentName);
        }

        SmartOrders.Bridge.UpdateAggregation(_instrumentName, totalPosition, totalPL, totalPLWithCommission, totalPipsPL, totalPipsPLWithCommission, totalAverage, balance);
    }
    internal static unsafe void ReportOrderResult(int commandId, int orderType, char* instrumentName,
        int result, char* comment, int ticket, double* @params)
    {
        string _comment;
        if (comment == null)
        {
            _comment = null;
        }
        else
        {
            _comment = new string(comment);
        }

        string _instrumentName;
        if (instrumentName == null)
        {
            _instrumentName = null;
        }
        else
        {
            _instrumentName = new string(instrumentName);
        }

        // The caller's params must hold at least ParametersCount doubles, because that many are
        // read whatever the order type.
        double[] parameters = new double[SmartOrders.CommandResults.CommandResultParametersInfo.ParametersCount];
        for (int i = 0; i < parameters.Length; i++)
        {
            parameters[i] = @params[i];
        }

        SmartOrders.Bridge.ReportOrderResult(commandId, orderType, _instrumentName, result, _comment, ticket, parameters);
    }
    /// <summary>
    /// Forwards the flag unchanged.
    /// </summary>
    internal static void UpdateHeartbeat(int expertsOn)
    {
        SmartOrders.Bridge.UpdateHeartbeat(expertsOn);
    }
    /// <summary>
    /// Both depth-of-market functions below pass the literal 5 instead of calling this method.
    /// </summary>
    internal static int mGetDoMSize()
    {
        // The depth of market has a fixed size of 5 levels. The caller's arrays must hold at least
        // this many, because 5 is also what is requested below.
        return 5;
    }
    /// <summary>
    /// Returns 0 after copying the levels. All five pointers are checked before the bridge is
    /// asked, so a null pointer never triggers a lookup.
    /// </summary>
    internal static unsafe int mGetDepthOfMarket(char* instrumentName, double* bids, double* asks, double* bidsVolume, double* asksVolume)
    {
        if (instrumentName != null && bids != null && asks != null && bidsVolume != null && asksVolume != null)
        {
            SmartOrders.MT4.DoMData entry = SmartOrders.Bridge.GetDepthOfMarket(new string(instrumentName), 5);
            if (entry == null)
            {
                // -1 means no data for the instrument. -64 below means a required pointer was
                // null.
                return -1;
            }

            // The loop runs to entry.DoMSize, so the four arrays must hold that many entries.
            for (int i = 0; i < entry.DoMSize; i++)
            {
                bids[i] = entry.Bid(i);
                asks[i] = entry.Ask(i);
                bidsVolume[i] = entry.BidVolume(i);
                asksVolume[i] = entry.AskVolume(i);
            }

            return 0;
        }

        return -64;
    }
    /// <summary>
    /// Works like mGetDepthOfMarket, plus domId, which lets the caller skip the copy when the data
    /// has not changed.
    /// </summary>
    internal static unsafe int mGetDepthOfMarketEx(char* instrumentName, int* domId, double* bids, double* asks, double* bidsVolume, double* asksVolume)
    {
        if (instrumentName != null && domId != null && bids != null && asks != null && bidsVolume != null && asksVolume != null)
        {
            SmartOrders.MT4.DoMData entry = SmartOrders.Bridge.GetDepthOfMarket(new string(instrumentName), 5);
            if (entry == null)
            {
                return -1;
            }

            // If the caller's domId already matches, the return is 1 and the arrays are not
            // touched. A return of 0 means new levels were copied and domId was updated.
            if (*domId == entry.DoMId)
            {
                return 1;
            }

            // For example, if the caller passes 7 and entry.DoMId is 8, the levels are copied,
            // *domId becomes 8 and 0 is returned. A later call that passes 8 then returns 1 while
            // the id stays 8.
            for (int i = 0; i < entry.DoMSize; i++)
            {
                bids[i] = entry.Bid(i);
                asks[i] = entry.Ask(i);
                bidsVolume[i] = entry.BidVolume(i);
                asksVolume[i] = entry.AskVolume(i);
            }

            *domId = entry.DoMId;
            return 0;
        }

        return -64;
    }
    /// <summary>
    /// Converts both strings, keeping null as null, and returns whatever the bridge returns.
    /// </summary>
    internal static unsafe int mNotify(int icon, char* title, char* description)
    {
        string _title;
        if (title == null)
        {
            _title = null;
        }
        else
        {
            _title = new string(title);
        }

        string _description;
        if (description == null)
        {
            _description = null;
        }
        else
        {
            _description = new string(description);
        }

        return SmartOrders.Bridge.Notify(icon, _title, _description);
    }
    /// <summary>
    /// Moves the read position back one character and stores _Meta there, unless _Meta is EOF. For
    /// example, after "ab" is read the position is past 'b'. Putting back 'b' matches the previous
    /// byte, so the position steps back and 'b' is returned. The result is -1 when there is no get
    /// area or nothing has been read.
    /// </summary>
    internal static unsafe int PutBackChar(std.gs* p, int _Meta)
    {
        sbyte* s = BufferGptr((std.cz*)p);

        // A put-back needs a get area and at least one byte before the current position.
        if (s != null && s > BufferEback((std.cz*)p))
        {
            // Putting back is allowed for EOF, for a character that matches the previous one, or
            // when bit 2 of the mode at offset 60 is clear.
            if (_Meta == -1 || (sbyte)_Meta == *(s - 1) || 0 == (*(int*)((nint)p + 60) & 2))
            {
                BufferGbump((std.cz*)p, -1);

                // For EOF, the byte already there is kept. Only a real character overwrites it.
                if (-1 != _Meta)
                {
                    *BufferGptr((std.cz*)p) = (sbyte)_Meta;
                }

                int t_2;
                if (_Meta == -1)
                {
                    // EOF is put back as a plain step back and reported as 0, so the caller never
                    // sees -1 for a success.
                    t_2 = 0;
                }
                else
                {
                    t_2 = _Meta;
                }
                return t_2;
            }
        }
        return -1;
    }
    /// <summary>
    /// Assignment is done by swapping, so _Right ends up holding the previous state of p.
    /// </summary>
    internal static unsafe std.gr* AssignStream(std.gr* p, std.gr* _Right)
    {
        SwapStream(p, _Right);
        return p;
    }
    /// <summary>
    /// Hands the pointer to the handle to zg.
    /// </summary>
    internal static unsafe void PushWindow(std.iq* p, HWND__** _Val)
    {
        zg(p, _Val);
    }
    internal static unsafe void DestroyWindowList(std.iq* p)
    {
        ya(p);
    }
    /// <summary>
    /// Empties p, then copies the source's handles into it. For example, if the source's first and
    /// last pointers are 12 bytes apart, 3 handles are copied.
    /// </summary>
    internal static unsafe std.iq* CopyWindowList(std.iq* p, std.iq* _Right)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
        // The source's last pointer sits 4 bytes in. The span from its first pointer up to this
        // one sets the count.
        std.iq* p_2 = (std.iq*)((nint)_Right + 4);
        // Copies the element count of the source, meaning its byte span divided by 4, into a list
        // that has just been emptied.
        zi(p, (uint)(*(int*)p_2 - *(int*)_Right >> 2), (HWND__***)_Right, (HWND__***)p_2);
        return p;
    }
    /// <summary>
    /// The three words are the first, last and end pointers that BuyWindows sets. All zero means no
    /// storage.
    /// </summary>
    internal static unsafe std.iq* CreateWindowList(std.iq* p)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
        return p;
    }
    /// <summary>
    /// The sentry's flag is the byte at offset 4. Any nonzero value counts as ok.
    /// </summary>
    internal static unsafe bool IsSentryOk(std.cl.sentry* p)
    {
        return *(byte*)((nint)p + 4) != 0;
    }
    internal static unsafe sbyte* ForwardChars(sbyte* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// The stream position is the sum of the two 64-bit parts.
    /// </summary>
    internal static unsafe long StreamPosOffset(std.dr* p)
    {
        // The two parts are the 64-bit words at offsets 0 and 8.
        return (*(long*)((nint)p + 8)) + (*(long*)p);
    }
    /// <summary>
    /// Swaps the ios state first, then the buffers that sit 24 bytes into each stream. A stream
    /// swapped with itself is left untouched.
    /// </summary>
    internal static unsafe void SwapStream(std.gr* p, std.gr* _Right)
    {
        if (p != _Right)
        {
            IosSwap((std.ch*)p, (std.ch*)_Right);
            std.gs* s;
            std.gs* p_2 = (std.gs*)((nint)_Right + 24);
            s = (std.gs*)((nint)p + 24);
            // The buffers are swapped only after the ios state, and only when they differ, so a
            // stream is never swapped with itself.
            if (s != p_2)
            {
                // xv runs on this stream's buffer before the swap, the same order AssignBuffer
                // uses.
                xv(s);
                SwapBuffer(s, p_2);
            }
        }
    }
    internal static unsafe std.ir* GetWindowAllocator(std.iq* p)
    {
        return (std.ir*)p;
    }
    internal static unsafe std.ir* CopyWindowAllocator(std.ir* p, std.ir* _Al)
    {
        return p;
    }
    /// <summary>
    /// The size is the word at offset 16. The capacity is the word at offset 20, which
    /// IsLargeString reads.
    /// </summary>
    internal static unsafe uint StringSize(std.bw* p)
    {
        return *(uint*)((nint)p + 16);
    }
    /// <summary>
    /// Writes size 0 and capacity 15, and puts a null in the first byte. After this, IsLargeString
    /// returns false, since 15 is not above 15.
    /// </summary>
    internal static unsafe void StringReset(std.bw* p)
    {
        *(int*)((nint)p + 16) = 0;
        *(int*)((nint)p + 20) = 15;
        *(sbyte*)p = 0;
    }
    /// <summary>
    /// -1 is the EOF value. NotEof maps it to 0 so that a success never looks like EOF, the same
    /// mapping PutBackChar uses.
    /// </summary>
    internal static int EofValue()
    {
        return -1;
    }
    internal static int NotEof(int _Meta)
    {
        return (-1 == _Meta) ? 0 : _Meta;
    }
    internal static bool IntEquals(int _Left, int _Right)
    {
        return _Left == _Right;
    }
    /// <summary>
    /// The char goes through byte, so 0xFF gives 255 and never equals the EOF value of -1.
    /// </summary>
    internal static int CharToInt(sbyte _Ch)
    {
        return (byte)_Ch;
    }
    /// <summary>
    /// Keeps only the low byte, so 255 becomes -1 and 256 becomes 0.
    /// </summary>
    internal static sbyte IntToChar(int _Meta)
    {
        return (sbyte)_Meta;
    }
    internal static bool CharEquals(sbyte _Left, sbyte _Right)
    {
        return _Left == _Right;
    }
    internal static unsafe std.ir* AssignWindowAllocator(std.ir* p, std.ir* A_0)
    {
        return p;
    }
    /// <summary>
    /// For example, a mode of 1 alone gives 2, a mode of 3 gives 0, and a mode of 2 gives 4.
    /// </summary>
    internal static int TranslateOpenMode(int _Mode)
    {
        int _New_mode = 0;
        // Each flag of the open mode becomes the matching buffer mode bit. A missing input or
        // output flag turns into the bit that disables that direction.
        if ((_Mode & 1) == 0)
        {
            _New_mode |= 4;
        }

        if ((_Mode & 2) == 0)
        {
            _New_mode |= 2;
        }

        if ((_Mode & 8) != 0)
        {
            _New_mode |= 8;
        }

        if ((_Mode & 4) != 0)
        {
            _New_mode |= 0x10;
        }

        return _New_mode;
    }
    /// <summary>
    /// Assigns by swapping, with a guard against self-assignment. xv runs on p first.
    /// </summary>
    internal static unsafe void AssignBuffer(std.gs* p, std.gs* _Right)
    {
        if (p != _Right)
        {
            xv(p);
            SwapBuffer(p, _Right);
        }
    }
    internal static unsafe std.ir* GetPairAllocator(std.iu* p)
    {
        return (std.ir*)p;
    }
    internal static unsafe std.ir* GetWindowAllocatorConst(std.iq* p)
    {
        return (std.ir*)p;
    }
    /// <summary>
    /// The count is in bytes, which equals characters here. Overlapping ranges are allowed because
    /// memmove is used.
    /// </summary>
    internal static unsafe sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        memmove(_First1, _First2, _Count);
        return _First1;
    }
    /// <summary>
    /// Swaps the base buffer state first and then the fields at offsets 56 and 60. Self-swap is
    /// skipped.
    /// </summary>
    internal static unsafe void SwapBuffer(std.gs* p, std.gs* _Right)
    {
        if (p != _Right)
        {
            BufferSwap((std.cz*)p, (std.cz*)_Right);
            sbyte** p_2 = (sbyte**)((nint)p + 56);
            sbyte** p_3 = (sbyte**)((nint)_Right + 56);
            sbyte* s = *p_2;
            *p_2 = *p_3;
            *p_3 = s;
            // The pointer at offset 56 and the mode at offset 60 are swapped along with the base
            // buffer, so each stream keeps a matching state.
            int u = *(int*)((nint)p + 60);
            *(int*)((nint)p + 60) = *(int*)((nint)_Right + 60);
            *(int*)((nint)_Right + 60) = u;
        }
    }
    internal static unsafe std.ir* GetPairAllocatorConst(std.iu* p)
    {
        return (std.ir*)p;
    }
    internal static unsafe void SwapInts(int* _Left, int* _Right)
    {
        int _Tmp = *_Left;
        *_Left = *_Right;
        *_Right = _Tmp;
    }
    /// <summary>
    /// Reads the pointer stored at _from_object, not a string at that address. A null stored
    /// pointer gives null. WideToStringAlt does the same.
    /// </summary>
    internal static unsafe string WideToString(char** _from_object)
    {
        char* p = *_from_object;
        if (p == null)
        {
            return null;
        }
        else
        {
            return new string(p);
        }
    }
    /// <summary>
    /// A count of 0 gives an empty array without reading elements, so elements may then be null.
    /// </summary>
    internal static unsafe int[] MarshalInts(int count, int* elements)
    {
        int[] returnValue = new int[count];

        for (int i = 0; i < count; i++)
        {
            returnValue[i] = elements[i];
        }

        return returnValue;
    }
    /// <summary>
    /// Same as MarshalInts, for doubles.
    /// </summary>
    internal static unsafe double[] MarshalDoubles(int count, double* elements)
    {
        double[] returnValue = new double[count];

        for (int i = 0; i < count; i++)
        {
            returnValue[i] = elements[i];
        }

        return returnValue;
    }
    internal static unsafe string WideToStringAlt(char** _from_object)
    {
        char* p = *_from_object;
        if (p == null)
        {
            return null;
        }
        else
        {
            return new string(p);
        }
    }
    /// <summary>
    /// Compares the stored pointers, not the holders. On a tie, the left holder is returned.
    /// </summary>
    internal static unsafe sbyte** MaxPointer(sbyte** _Left, sbyte** _Right)
    {
        return *_Left >= *_Right ? _Left : _Right;
    }
    internal static unsafe std.gr* ForwardStream(std.gr* _Arg)
    {
        return _Arg;
    }
    internal static unsafe std.gs* ForwardBuffer(std.gs* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Zeroes the same three words as CreateWindowList.
    /// </summary>
    internal static unsafe std.iu* CreatePairWithAllocator(std.iu* p, std._One_then_variadic_args_t __unnamed000, std.ir* _Val1)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
        return p;
    }
    internal static unsafe std.iu* CreatePair(std.iu* p, std._Zero_then_variadic_args_t A_0)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
        return p;
    }
    internal static unsafe sbyte* ForwardCharPtr(sbyte* _Val)
    {
        return _Val;
    }
    internal static unsafe std.gr* MoveStream(std.gr* _Val)
    {
        return _Val;
    }
    internal static unsafe std.gs* MoveBuffer(std.gs* _Arg)
    {
        return _Arg;
    }
    internal static unsafe void DestroyWindowRange(HWND__** _First, HWND__** _Last, std.ir* _Al)
    {
    }
    internal static unsafe void SwapPointers(sbyte** _Left, sbyte** _Right)
    {
        sbyte* p = *_Left;
        *_Left = *_Right;
        *_Right = p;
    }
    internal static unsafe void SwapAllocators(std.dw* _Left, std.dw* _Right)
    {
    }
    /// <summary>
    /// The first word points at the container. When it is null, nothing is passed to ya.
    /// </summary>
    internal static unsafe void ReleaseTidyGuard(std.iv* p)
    {
        std.iq* _Ptr_container = *(std.iq**)p;
        if (_Ptr_container != null)
        {
            ya(_Ptr_container);
        }
    }
    internal static unsafe std.iw* CreateVectorValue(std.iw* p)
    {
        *(int*)p = 0;
        *(int*)((nint)p + 4) = 0;
        *(int*)((nint)p + 8) = 0;
        return p;
    }
    internal static unsafe void ReserveWindows(std.iq* p, uint _Newcapacity)
    {
        // Capacities above 0x3FFFFFFF are rejected before BuyWindows allocates.
        if (_Newcapacity > (0x7FFFFFFF / 2))
        {
            zv();
        }
        // BuyWindows overwrites all three pointers, leaving the list empty with room for
        // _Newcapacity handles.
        BuyWindows(p, _Newcapacity);
    }
    internal static unsafe std.ir* CreateWindowAllocator(std.ir* p)
    {
        return p;
    }
    /// <summary>
    /// For example, a capacity of 3 with storage at 0x2000 sets first and last to 0x2000 and the
    /// end to 0x200C.
    /// </summary>
    internal static unsafe void BuyWindows(std.iq* p, uint _Newcapacity)
    {
        HWND__** _Newvec = AllocateWindows((std.ir*)p, _Newcapacity);
        *(HWND__***)p = _Newvec;
        *(HWND__***)((nint)p + 4) = _Newvec;
        *(HWND__***)((nint)p + 8) = (HWND__**)((int)_Newcapacity * 4 + (nint)_Newvec);
    }
    /// <summary>
    /// 0x3FFFFFFF handles at 4 bytes each come to 0xFFFFFFFC bytes, the largest count whose byte
    /// size fits in a uint. WindowAllocatorMaxSize gives the same limit.
    /// </summary>
    internal static unsafe uint WindowListMaxSize(std.iq* p)
    {
        return 0x3FFFFFFF;
    }
    internal static unsafe uint WindowAllocatorMaxSize(std.ir* A_0)
    {
        return 0x3FFFFFFF;
    }
    internal static unsafe int* ForwardInt(int* _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Same null rule as WideToString, but the string pointer is passed directly instead of through
    /// a holder.
    /// </summary>
    internal static unsafe string MarshalAsString(std.hl __unnamed000, char* _from_object)
    {
        if (_from_object == null)
        {
            return null;
        }
        return new string(_from_object);
    }
    internal static unsafe HWND__** ForwardWindow(HWND__** _Arg)
    {
        return _Arg;
    }
    internal static unsafe std.ir* ForwardWindowAllocator(std.ir* _Arg)
    {
        return _Arg;
    }
    internal static unsafe HWND__*** ForwardWindowRef(HWND__*** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// N is the byte span. For example, a span of 12 bytes moves 3 handles and returns _Dest plus
    /// 12.
    /// </summary>
    internal static unsafe HWND__** MoveWindows(HWND__** _First, HWND__** _Last, HWND__** _Dest, std.ir* _Al)
    {
        int N = (int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, (uint)N);
        // Returns the destination end, rounded down to whole 4-byte handles.
        return (HWND__**)((N >> 2) * 4 + (nint)_Dest);
    }
    internal static unsafe HWND__** UnwrapIterator(HWND__*** _It)
    {
        return *_It;
    }
    internal static unsafe HWND__** GetIteratorValue(HWND__*** _Val)
    {
        return *_Val;
    }
    internal static unsafe std.dw* MoveAllocator(std.dw* _Arg)
    {
        return _Arg;
    }
    internal static unsafe sbyte** ForwardPointerArg(sbyte** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Reads the count through the pointer and allocates that many handles.
    /// </summary>
    internal static unsafe HWND__** AllocateWindowsFor(std.ir* _Al, uint* _Count)
    {
        return AllocateWindows(_Al, *_Count);
    }
    /// <summary>
    /// Sets the first word to the second, so the two bounds that CreateBackout set become equal.
    /// Returns that position.
    /// </summary>
    internal static unsafe HWND__** ReleaseBackout(std.ix* p)
    {
        HWND__** returnValue = *(HWND__***)((nint)p + 4);
        *(HWND__***)p = returnValue;
        return returnValue;
    }
    internal static unsafe void DestroyBackout(std.ix* p)
    {
    }
    /// <summary>
    /// Both bounds start at _Dest, and the allocator pointer sits at offset 8.
    /// </summary>
    internal static unsafe std.ix* CreateBackout(std.ix* p, HWND__** _Dest, std.ir* _Al_)
    {
        *(HWND__***)p = _Dest;
        *(HWND__***)((nint)p + 4) = _Dest;
        *(std.ir**)((nint)p + 8) = _Al_;
        return p;
    }
    internal static unsafe void OrphanRange(std.iq* p, HWND__** A_0, HWND__** A_1)
    {
    }
    internal static unsafe uint CalculateGrowth(std.iq* p, uint _Newsize)
    {
        // Capacity in elements is the byte span divided by 4.
        uint _Oldcapacity = (uint)(*(int*)((nint)p + 8) - *(int*)p >> 2);
        uint _Geometric = _Oldcapacity >> 1;
        // If growing by half would exceed the element limit, the limit is returned. Otherwise the
        // result is 1.5 times the old capacity, or the requested size if that is larger. For
        // example, capacity 10 and size 11 give 15.
        if (_Oldcapacity > 0x3FFFFFFF - _Geometric)
        {
            // For example, an old capacity of 0x30000000 has a half of 0x18000000. Since
            // 0x30000000 is above 0x3FFFFFFF minus that half, the limit is returned.
            return 0x3FFFFFFF;
        }
        else
        {
            uint _Masscapacity = _Geometric + _Oldcapacity;
            if (_Masscapacity >= _Newsize)
            {
                return _Masscapacity;
            }
            else
            {
                return _Newsize;
            }
        }
    }
    internal static unsafe HWND__** AllocateWindows(std.ir* p, uint _Count)
    {
        // The counts are checked against 0x3FFFFFFF so that multiplying by 4 cannot overflow a
        // uint.
        if (_Count > 0x3FFFFFFF)
        {
            sx();
        }
        uint _Size = _Count * 4U;
        void* returnValue;
        if (_Size >= 0x1000)
        {
            returnValue = AllocateAligned(_Size);
        }
        else if (0U != _Size)
        {
            returnValue = @new(_Size);
        }
        else
        {
            returnValue = null;
        }
        return (HWND__**)returnValue;
    }
    /// <summary>
    /// Uses the same formula as CalculateGrowth: the span from first to end, divided by 4.
    /// </summary>
    internal static unsafe uint WindowCapacity(std.iq* p)
    {
        return (uint)(*(int*)((nint)p + 8) - *(int*)p >> 2);
    }
    /// <summary>
    /// Copies one handle as a 4-byte word. ConstructWindow and the other handle constructors below
    /// do the same.
    /// </summary>
    internal static unsafe void StoreWindow(HWND__** _Obj, HWND__** p)
    {
        *(int*)_Obj = *(int*)p;
    }
    internal static unsafe HWND__** UnfancyWindow(HWND__** _Ptr)
    {
        return _Ptr;
    }
    internal static unsafe void ConstructWindow(std.ir* __unnamed000, HWND__** _Ptr, HWND__** p)
    {
        *(int*)_Ptr = *(int*)p;
    }
    /// <summary>
    /// Same as MoveWindows, since the handles are copied byte for byte either way.
    /// </summary>
    internal static unsafe HWND__** CopyWindows(HWND__** _First, HWND__** _Last, HWND__** _Dest, std.ir* _Al)
    {
        int N = (int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, (uint)N);
        return (HWND__**)((N >> 2) * 4 + (nint)_Dest);
    }
    internal static unsafe HWND__** UnwrapIteratorAlt(HWND__*** _It)
    {
        return *_It;
    }
    internal static unsafe HWND__*** ForwardIterator(HWND__*** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Returns _Dest plus the byte span without rounding. For a whole number of handles, this
    /// equals the result of CopyWindows.
    /// </summary>
    internal static unsafe HWND__** CopyWindowsMemmove(HWND__** _First, HWND__** _Last, HWND__** _Dest)
    {
        uint N = (uint)(int)((nint)_Last - (nint)_First);
        memmove(_Dest, _First, N);
        return (HWND__**)((int)N + (nint)_Dest);
    }
    /// <summary>
    /// The largest accepted count, 0x3FFFFFFF, gives 0xFFFFFFFC bytes.
    /// </summary>
    internal static uint GetWindowBytes(uint _Count)
    {
        if (_Count > 0x3FFFFFFF)
        {
            sx();
        }
        return _Count << 2;
    }
    internal static unsafe HWND__** ForwardWindowValue(HWND__** _Val)
    {
        return _Val;
    }
    internal static unsafe HWND__** ForwardWindowArg(HWND__** _Arg)
    {
        return _Arg;
    }
    internal static unsafe HWND__** ForwardWindowArgAlt(HWND__** _Arg)
    {
        return _Arg;
    }
    internal static unsafe void ConstructWindowAt(std.ir* __unnamed000, HWND__** _Ptr, HWND__** p)
    {
        *(int*)_Ptr = *(int*)p;
    }
    internal static unsafe HWND__** ForwardWindowMove(HWND__** _Arg)
    {
        return _Arg;
    }
    internal static unsafe void ConstructWindowMove(std.ir* __unnamed000, HWND__** _Ptr, HWND__** p)
    {
        *(int*)_Ptr = *(int*)p;
    }
    /// <summary>
    /// Cleanup uses this when teardown fails. It carries the original load failure and the teardown
    /// failure, and either may be null.
    /// </summary>
    internal static void ThrowModuleLoadExceptionHandlerException(System.Exception innerException, System.Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }
    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }
    /// <summary>
    /// RegisterUnloadEvents registers DomainUnload through this.
    /// </summary>
    internal static void AddUnloadHandler(System.EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    /// <summary>
    /// Reads the 16 bytes as one 4-byte value, two 2-byte values and eight single bytes. The
    /// multibyte fields are read in the machine's byte order.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Guid ConvertGuid(_GUID* guid)
    {
        return new System.Guid(*(uint*)guid, *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6),
            *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11),
            *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Reasons 0 and 1 mean DllMain is running for process detach or attach, which is a point
        // where managed code must not run.
        uint reason = __scrt_native_dllmain_reason;
        switch (reason)
        {
            case 0:
            case 1:
                return false;
        }

        // Every other reason value, including those above 1, returns true.
        return true;
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe int DefaultDomainCallback(void* cookie)
    {
        // The callback exists only to run code in the default domain. The return value 0 signals
        // success.
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsNativeInitializationActive()
    {
        // Native initialization is active when one startup path has not yet run, or while the
        // native startup state is still uninitialized.
        return (abr() && !rc) || (abs() && !rj && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }
    /// <summary>
    /// Returns ra unchanged.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool GetNativeStartupFlag()
    {
        return ra;
    }
    /// <summary>
    /// Clears appDomainInitialized. After that, DomainUnload does nothing.
    /// </summary>
    internal static void ResetInitialized()
    {
        appDomainInitialized = 0;
    }
    /// <summary>
    /// Clears appDomainUninitializing, so a later DomainUnload can pass its gate again.
    /// </summary>
    internal static void ResetUninitialized()
    {
        appDomainUninitializing = 0;
    }
    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }
    internal static void ResetPerAppDomainProgress()
    {
        perAppDomainProgress = b.Progress.NotStarted;
    }
    internal static void ResetPerProcessProgress()
    {
        perProcessProgress = b.Progress.NotStarted;
    }
    internal static void ResetVtablesProgress()
    {
        vtablesProgress = b.Progress.NotStarted;
    }
    internal static void ResetNativeProgress()
    {
        nativeProgress = b.Progress.NotStarted;
    }
    /// <summary>
    /// The message is set before abv is called, so if abv throws, GetErrorMessage returns this
    /// text.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* p)
    {
        SetErrorMessage((ja*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        abv();
    }
    /// <summary>
    /// The message is set before DomainUnload is registered, so a failure while registering reports
    /// this text.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(b.LanguageSupport* p)
    {
        SetErrorMessage((ja*)p, "The C++ module failed to load during registration for the unload events.\n");
        AddUnloadHandler(new System.EventHandler(DomainUnload));
    }
    /// <summary>
    /// Runs _app_exit_callback. DomainUnload and Cleanup call this whether or not theirs was the
    /// last reference.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }
    /// <summary>
    /// Runs _exit_callback, then clears rc and rj. Returns 0, the same value DefaultDomainCallback
    /// returns.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        // The exit callbacks run before any flag is cleared.
        _exit_callback();
        rc = false;

        // The native runtime is shut down only when rg is set. Clearing rg afterwards keeps a
        // repeated call from running _cexit twice.
        if (rg)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            rg = false;
        }

        // rj is cleared whether or not rg was set.
        rj = false;
        return 0;
    }
    /// <summary>
    /// This is the handler that RegisterUnloadEvents adds. PrePrepareMethod and the reliability
    /// contract prepare it for a constrained execution region.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    internal static void DomainUnload(object A_0, System.EventArgs A_1)
    {
        // Interlocked.Exchange makes sure that only the first unload event tears down this domain.
        // Later events see appDomainUninitializing already set to 1 and do nothing.
        if (appDomainInitialized != 0 && System.Threading.Interlocked.Exchange(ref appDomainUninitializing, 1) == 0)
        {
            // The decrement is read before the domain's exit callbacks run. Process-wide teardown
            // happens only when this was the last reference counted in rd.
            bool tearDown = System.Threading.Interlocked.Decrement(ref rd) == 0;
            // The domain's exit callbacks run even when other references remain. Only the call to
            // acm depends on the count.
            UninitializeAppDomain();
            if (tearDown)
            {
                acm();
            }
        }
    }
    /// <summary>
    /// Undoes the increment of rd made in Initialize. Unlike DomainUnload, it does not check
    /// appDomainInitialized or appDomainUninitializing.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void Cleanup(b.LanguageSupport* p, System.Exception innerException)
    {
        try
        {
            bool tearDown = System.Threading.Interlocked.Decrement(ref rd) == 0;
            UninitializeAppDomain();
            if (tearDown)
            {
                acm();
            }
        }
        catch (System.Exception e)
        {
            // If teardown fails while an earlier load failure is being handled, both exceptions
            // are wrapped, so neither one is lost.
            ThrowModuleLoadExceptionHandlerException(innerException, e);
        }
        catch
        {
            // A thrown object that is not an Exception ends up here, so there is no teardown
            // exception to pass.
            ThrowModuleLoadExceptionHandlerException(innerException, null);
        }
    }
    /// <summary>
    /// AllocHandle stores a new GCHandle in the first word of p, and DestroyLanguageSupport frees
    /// it.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe b.LanguageSupport* CreateLanguageSupport(b.LanguageSupport* p)
    {
        AllocHandle((ja*)p);
        return p;
    }
    [System.Security.SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(b.LanguageSupport* p)
    {
        FreeHandle((ja*)p);
    }
    /// <summary>
    /// Sets the generic message, increments rd and then runs acj. On failure it undoes the
    /// increment through Cleanup and rethrows as a module load exception that carries the latest
    /// message.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void Initialize(b.LanguageSupport* p)
    {
        bool hasEntered = false;
        // Prepares the constrained region for the try that follows. The inner try is prepared the
        // same way.
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The message is set before initialization starts so that any failure reports it.
            // Later steps overwrite it with a more specific text.
            SetErrorMessage((ja*)p, "The C++ module failed to load.\n");
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // The increment sits inside a finally block so that an asynchronous abort cannot
                // leave it half done. hasEntered then records whether a Cleanup is owed.
                System.Threading.Interlocked.Increment(ref rd);
                hasEntered = true;
            }

            // If acj throws, the message in place at that moment is the one reported.
            acj(p);
        }
        catch (System.Exception e)
        {
            // Cleanup undoes the rd increment only when it actually took place. A failure before
            // that point goes straight to the load exception.
            if (hasEntered)
            {
                Cleanup(p, e);
            }
            // If Cleanup throws, this line is not reached, and the caller sees the handler
            // exception instead.
            ThrowModuleLoadException(GetErrorMessage((ja*)p), e);
        }
        catch
        {
            // Catches thrown objects that are not Exceptions. The same steps run with no inner
            // exception.
            if (hasEntered)
            {
                Cleanup(p, null);
            }
            ThrowModuleLoadException(GetErrorMessage((ja*)p), null);
        }
    }
    [System.Security.SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(ja* p)
    {
        // The first 4 bytes hold a GCHandle. It is valid only between AllocHandle and FreeHandle.
        System.IntPtr _data_ptr = new System.IntPtr(*(int*)p);
        // The explicit conversion turns the stored value back into the handle that AllocHandle
        // made.
        System.Runtime.InteropServices.GCHandle _data_handle = (System.Runtime.InteropServices.GCHandle)_data_ptr;
        // Target stays null until SetErrorMessage runs, because AllocHandle creates the handle
        // with a null target.
        return (string)_data_handle.Target;
    }
    /// <summary>
    /// Replaces the handle's target, dropping the previous message. Returns p for chaining.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ja* SetErrorMessage(ja* p, string message)
    {
        System.IntPtr _data_ptr = new System.IntPtr(*(int*)p);
        System.Runtime.InteropServices.GCHandle _data_handle = (System.Runtime.InteropServices.GCHandle)_data_ptr;
        _data_handle.Target = message;
        return p;
    }
    /// <summary>
    /// The first word is reset to 0 after the free, so it no longer holds the freed handle.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeHandle(ja* p)
    {
        System.IntPtr _data_ptr = new System.IntPtr(*(int*)p);
        System.Runtime.InteropServices.GCHandle _data_handle = (System.Runtime.InteropServices.GCHandle)_data_ptr;
        _data_handle.Free();
        *(int*)p = 0;
    }
    /// <summary>
    /// GCHandle.Alloc(null) makes a normal handle with no target yet. Its value is written into the
    /// first word of p.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ja* AllocHandle(ja* p)
    {
        System.IntPtr _data_ptr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = _data_ptr.ToPointer();
        return p;
    }
    /// <summary>
    /// A node is two words, the next node at offset 0 and the facet at offset 4. That makes 8 bytes
    /// in all, matching the size passed to delete.
    /// </summary>
    internal static unsafe std._Fac_node* CreateFacetNode(std._Fac_node* p, std._Fac_node* _Nextarg, std._Facet_base* _Facptrarg)
    {
        *(std._Fac_node**)p = _Nextarg;
        *(std._Facet_base**)((nint)p + 4) = _Facptrarg;
        return p;
    }
    /// <summary>
    /// Walks the list from rv, taking one node off the front at a time until rv is null. Each facet
    /// goes to acx, and each node is freed with size 8.
    /// </summary>
    internal static unsafe void TidyFacets(std._Fac_tidy_reg_t* p)
    {
        while (rv != null)
        {
            std._Fac_node* node = rv;
            // Each node is unlinked before it is destroyed, so the list head never points at freed
            // memory.
            rv = *(std._Fac_node**)rv;
            acx(node);
            delete(node, 8u);
        }
    }
    /// <summary>
    /// Returns p whether or not the node was freed.
    /// </summary>
    internal static unsafe void* DeleteFacetNode(std._Fac_node* p, uint A_0)
    {
        acx(p);
        // Memory is freed only when bit 0 is set. Otherwise only the facet is destroyed.
        if ((A_0 & 1u) != 0u)
        {
            delete(p, 8u);
        }
        return p;
    }
    /// <summary>
    /// Registers the address of adb through _atexit_m.
    /// </summary>
    internal static unsafe void RegisterFacetTidy()
    {
        _atexit_m(&adb);
    }
    /// <summary>
    /// Pushes a node for _This onto the front of the list. The node's next is the old rv, and rv
    /// moves to the node at the end.
    /// </summary>
    internal static unsafe void SaveFacet(std._Facet_base* _This)
    {
        // Allocates an 8-byte node, the size the release paths pass to delete.
        std._Fac_node* node = (std._Fac_node*)@new(8u);
        bool constructed = false;
        std._Fac_node* result;
        try
        {
            if (node != null)
            {
                *(std._Fac_node**)node = rv;
                *(std._Facet_base**)((nint)node + 4) = _This;
                result = node;
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            // If building the node did not finish, its memory is released, so nothing leaks when
            // an exception occurs.
            if (!constructed)
            {
                delete(node, 8u);
            }
        }

        // rv changes only after the try block has completed.
        rv = result;
    }
    /// <summary>
    /// Exception filter. The SecurityPermission assert lets it call unmanaged code, and the
    /// reliability contract marks it fit for constrained execution.
    /// </summary>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Assert, UnmanagedCode = true)]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static unsafe int FilterCppException(_EXCEPTION_POINTERS* pExPtrs)
    {
        // The first field of _EXCEPTION_POINTERS points at the exception record, whose first field
        // is the exception code read below.
        EHExceptionRecord* record = *(EHExceptionRecord**)pExPtrs;
        // Only the C++ exception code is handled here. Any other record returns 0 so the search
        // goes on.
        if (*(int*)record != -529697949)
        {
            return 0;
        }

        *__current_exception() = record;
        *__current_exception_context() = *(void**)((nint)pExPtrs + 4);
        // terminate is called once the record and context are stored. The return after it is
        // reached only if terminate returns.
        terminate();
        return 0;
    }
    /// <summary>
    /// Converts the count to uint so that the other __ehvec_dtor overload is called with the same
    /// arguments.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
        System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
    {
        __ehvec_dtor(ptr, size, (uint)count, destructor);
    }
    /// <summary>
    /// Returns the handle boxed as a ValueType, not the lock object itself. Returns null when no
    /// handle is stored.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe System.ValueType GetLock()
    {
        if (lockHandle != null)
        {
            System.IntPtr handle = new System.IntPtr(lockHandle);
            return System.Runtime.InteropServices.GCHandle.FromIntPtr(handle);
        }
        return null;
    }
    /// <summary>
    /// lockHandle is cleared first, and then adh receives the new object.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void SetLock(object value)
    {
        lockHandle = null;
        adh(value);
    }
    /// <summary>
    /// The lock counts as present when adi returns a non-null object.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return adi() != null;
    }
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void InitializeLock()
    {
        if (!IsLockInitialized())
        {
            // The lock object is created once. Each later call only raises the reference count,
            // which ReleaseLockReference lowers again.
            SetLock(new object());
            // The count restarts only when a new lock object is made.
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ReleaseLockReference()
    {
        // The lock is released when the last reference goes away, so calls to InitializeLock and
        // ReleaseLock must be paired.
        lockRefCount = lockRefCount - 1;
        if (lockRefCount == 0)
        {
            adj();
        }
    }
    /// <summary>
    /// Monitor.Enter throws on a null object. TryEnterLock checks IsLockInitialized before calling
    /// this.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void EnterLock()
    {
        System.Threading.Monitor.Enter(adi());
    }
    /// <summary>
    /// Monitor.Exit throws if this thread does not hold the lock, so each call must follow a
    /// matching EnterLock.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ExitLock()
    {
        System.Threading.Monitor.Exit(adi());
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        // If there is no lock, this returns false without entering, and callers then skip their
        // protected work.
        if (IsLockInitialized())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }
    /// <summary>
    /// Mirrors TryEnterLock: it exits only when the lock exists and reports whether it did.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (IsLockInitialized())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }
    /// <summary>
    /// InitializeLock adds a reference on every call, even when the lock already exists, so each
    /// EnsureLock needs a matching ReleaseLock.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool EnsureLock()
    {
        InitializeLock();
        return IsLockInitialized();
    }
    /// <summary>
    /// Drops one reference. adj is called only when the count reaches 0.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ReleaseLock()
    {
        ReleaseLockReference();
    }
    /// <summary>
    /// Appends func to an exit list whose size, end and begin are passed by pointer, and grows the
    /// block when it is full. Returns 0 when func was stored, and -1 for a null func, a missing
    /// lock or a failed allocation. The bounds are read and written in encoded form.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            // A null callback is refused before the lock is taken.
            return -1;
        }

        if (TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // used is the byte distance between the bounds, and each slot takes 4 bytes.
                    int used = (int)((nint)end - (nint)begin);
                    // Grows the list only when the slots in use reach size minus one. Here used is
                    // a byte count, so shifting it by 2 turns it into a slot count on this 32-bit
                    // layout.
                    if (*__pexit_list_size - 1 < (uint)used >> 2)
                    {
                        try
                        {
                            uint bytes = *__pexit_list_size * 4;
                            // The growth is capped at 2048 bytes. With 32 slots the block goes
                            // from 128 to 256 bytes, and with 1024 slots it goes from 4096 to 6144
                            // bytes.
                            uint growth = bytes < 2048u ? bytes : 2048u;
                            System.IntPtr block = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr(begin), new System.IntPtr((int)(bytes + growth)));
                            end = (delegate*<void>*)((nint)block.ToPointer() + used);
                            begin = (delegate*<void>*)block.ToPointer();
                            // The slot count grows by its own size, capped at 512 more, which
                            // matches the byte growth. So 32 slots become 64, and 1024 become
                            // 1536.
                            uint size = *__pexit_list_size;
                            *__pexit_list_size = size + (512u < size ? 512u : size);
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // If the larger reallocation runs out of memory, this fallback tries
                            // again with room for only four more slots. A second out-of-memory
                            // failure reaches the outer catch, and the function then returns -1.
                            System.IntPtr block = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr(begin), new System.IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            // end is moved by the same offset it had from the old block. It must
                            // be rebased before begin is replaced.
                            end = (delegate*<void>*)((nint)block.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)block.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }

                    *end = func;
                    // Each entry takes 4 bytes. The end pointer moves forward past the slot that
                    // was just written.
                    end = (delegate*<void>*)((nint)end + 4);
                    // registered is set only after the entry is written, so the code after the
                    // lock can tell whether the store happened.
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released even when an OutOfMemoryException ends the work early.
                TryExitLock();
            }

            // A nonzero registered value means the store finished under the lock. If the lock was
            // never initialized, or allocation failed, the result is -1.
            if (registered != null)
            {
                return 0;
            }
        }

        return -1;
    }
    /// <summary>
    /// Returns 0 when the lock cannot be set up, and 1 after the list is created. AllocHGlobal
    /// throws on failure instead of returning a null block.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (EnsureLock())
        {
            // The initial block is 128 bytes, which holds 32 four-byte slots. The sizes set below
            // must match this.
            System.IntPtr block = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            // The list starts empty, so begin and end hold the same encoded pointer.
            rw = (delegate*<void>*)EncodePointer(block.ToPointer());
            sa = rw;
            rx = 32u;
            result = 1;
        }
        return result;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        // _atexit_helper can take these three fields by address to add entries to this list.
        if (EnsureLock())
        {
            System.IntPtr block = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            // This is the per-app-domain version of the list above, with the same 128-byte,
            // 32-slot start. It returns 1 even if EnsureLock fails.
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }
    /// <summary>
    /// Returns the module of the type b.ThisModule. ResolveFunction resolves tokens within it.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }
    /// <summary>
    /// Turns a method token into a callable function pointer for a method in this module.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
    {
        System.ModuleHandle handle = GetModuleHandle();
        // The pointer passed in holds a metadata method token, not an address. It is resolved
        // within this module.
        System.RuntimeMethodHandle method = handle.ResolveMethodHandle((int)(nint)(void*)methodToken);
        // The runtime method handle gives the entry address, which is returned as an unmanaged
        // function pointer type.
        System.IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
