// The native methods and fields Module1.cs calls but the decompiler did not emit (their bodies
// are native code or C++/CLI runtime support). Declarations only, in the form of the other
// externs of Module1; nothing here is called at run time on .NET.
using cynotor.audiolib.clr;

internal unsafe partial class Module1
{
	// MediaAdapter, capture and render destructors

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bcu(
		NativeAudio.MediaAdapter* self);

	/// <summary>
	/// bnc takes only a CCapture pointer and returns nothing, so any failure inside it cannot reach
	/// the caller through a return value. MethodImplOptions.Unmanaged marks the body as native
	/// code, and PreserveSig keeps the declared signature with no HRESULT-to-exception translation.
	/// SuppressUnmanagedCodeSecurity skips the .NET Framework security stack walk on each call.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bnc(
		NativeAudio.Audio.Capture._Private.CCapture* self);

	/// <summary>
	/// brj has the same shape as bnc but takes a CRender pointer, the 376-byte type declared in
	/// Module1.NativeTypes.cs.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void brj(
		NativeAudio.Audio.Render._Private.CRender* self);

	/// <summary>
	/// bro gets no buffer length other than the 32-bit sampleCount, so the caller must keep data
	/// valid for as much as that count covers until the call returns. The render pointer has the
	/// same type that brj takes.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bro(
		NativeAudio.Audio.Render._Private.CRender* render,
		byte* data,
		uint sampleCount);

	// C++ standard library: tree, vector, string, allocation, thread binders

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bgy(
		std.ep* self,
		std.eq* allocator);

	/// <summary>
	/// bhf receives only the address. Because std.ea is opaque here, managed code cannot check what
	/// the pointer refers to.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bhf(
		std.ea* self);

	/// <summary>
	/// This bhl overload and the next one differ only in their argument type. C# has no implicit
	/// conversion from a pointer to ulong, so a std.ec* argument always binds here and a ulong
	/// argument always binds to the other overload.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bhl(
		std.ec* self);

	/// <summary>
	/// This overload is chosen only for a 64-bit unsigned integer argument, such as an address
	/// already cast to ulong.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bhl(
		ulong pointer);

	/// <summary>
	/// C# char is a 2-byte UTF-16 unit, so text points at 16-bit units and length is passed apart
	/// from the pointer. The result has the same pointer type as self.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern std.em* bht(
		std.em* self,
		char* text,
		ulong length);

	/// <summary>
	/// bil is given a char pointer and no length, so the callee has to find the extent of the text
	/// by itself.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern ulong bil(
		char* text);

	/// <summary>
	/// biw takes a std.eq pointer and returns a std.ep pointer, which are the two parameter types
	/// of bgy just above.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern std.ep* biw(
		std.eq* allocator);

	/// <summary>
	/// bje has no arguments and no result, so every effect it has is on native state that this
	/// declaration cannot show.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bje();

	/// <summary>
	/// bjf takes the same std.ec pointer as the first bhl overload, plus a 64-bit size argument.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bjf(
		std.ec* self,
		ulong newCapacity);

	/// <summary>
	/// bkf returns an untyped void pointer that callers must cast. The request size is a 64-bit
	/// ulong.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* bkf(
		ulong bytes);

	/// <summary>
	/// bks has the same parameterless void shape as bje.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bks();

	/// <summary>
	/// bns returns void, so any output goes through one of its three pointers. The caller must
	/// supply valid storage for each of them.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bns(
		std.eb* self,
		std.gq* result,
		std.gp* value);

	/// <summary>
	/// bnw pairs a std.thread pointer with a std.gr pointer. The next two externs, bnx and boe,
	/// also take std.gr.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bnw(
		std.thread* self,
		std.gr* function);

	/// <summary>
	/// The last parameter is the address of a CCapture pointer variable, not the object itself. The
	/// caller must keep that variable alive for as long as the native side may read it.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bnx(
		std.gr* self,
		a.gs* function,
		NativeAudio.Audio.Capture._Private.CCapture** capture);

	/// <summary>
	/// boe takes the std.gr pointer that bnx and bnw also receive.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void boe(
		std.gr* binder);

	/// <summary>
	/// bpw takes a single std.hd pointer and returns nothing.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bpw(
		std.hd* self);

	/// <summary>
	/// brw, brx and bsa follow the bnw, bnx and boe pattern, with std.ht, a.hu and CRender in place
	/// of std.gr, a.gs and CCapture.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void brw(
		std.thread* self,
		std.ht* function);

	/// <summary>
	/// As in bnx, the last parameter is the address of a CRender pointer variable.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void brx(
		std.ht* self,
		a.hu* function,
		NativeAudio.Audio.Render._Private.CRender** render);

	/// <summary>
	/// bsa takes the std.ht pointer that brx and brw also receive.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bsa(
		std.ht* binder);

	/// <summary>
	/// cqn returns a raw UTF-16 pointer with no accompanying length.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern char* cqn(
		std.fy* self);

	/// <summary>
	/// The covered region is size times count bytes, so 3 elements of 8 bytes span 24 bytes. The
	/// destructor is a delegate* function pointer with the default managed calling convention,
	/// taking void* and returning void.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __ehvec_dtor(
		void* ptr,
		ulong size,
		ulong count,
		delegate*<void*,
		void> destructor);

	// COM

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int IsEqualGUID(
		_GUID* guidOne,
		_GUID* guidOther);

	// C++/CLI module start-up and shut-down

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool bxy();

	/// <summary>
	/// Like bxy, bxz marshals its bool as U1: one byte, where 0 is false and any nonzero value is
	/// true.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool bxz();

	/// <summary>
	/// byc has no parameters and no result.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void byc();

	/// <summary>
	/// byq takes a pointer to b.LanguageSupport, an opaque 8-byte struct.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void byq(
		b.LanguageSupport* self);

	/// <summary>
	/// byt is another parameterless void extern.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void byt();

	/// <summary>
	/// bzg hands a managed object reference to a native implementation. bzh, below, is the only
	/// extern here that returns an object.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bzg(
		object value);

	/// <summary>
	/// bzh returns a managed object reference, the same type that bzg accepts.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern object bzh();

	/// <summary>
	/// bzi has no parameters and no result.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void bzi();

	/// <summary>
	/// This signature, no arguments and a void result, matches delegate*&lt;void&gt;, the element
	/// type of the azj and azn lists.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	/// <summary>
	/// _exit_callback has the same void() signature, so it also fits a delegate*&lt;void&gt; slot.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();

	// CRT and C++/CLI start-up state (native globals)

	/// <summary>
	/// The reason of the DllMain call in progress (0 process detach, 1 process attach).
	/// </summary>
	internal static uint __scrt_native_dllmain_reason;

	/// <summary>
	/// This static starts at 0, which is uninitialized in __scrt_native_startup_state, until some
	/// code assigns it.
	/// </summary>
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// Like the other statics of this partial class, awx is one value shared by every part of
	/// Module1. It reads false until it is set.
	/// </summary>
	internal static bool awx;

	/// <summary>
	/// awz is another shared static bool that starts as false.
	/// </summary>
	internal static bool awz;

	/// <summary>
	/// axc is also false by default.
	/// </summary>
	internal static bool axc;

	/// <summary>
	/// axf is also false by default.
	/// </summary>
	internal static bool axf;

	/// <summary>
	/// Number of loads of the module not yet cleaned up (changed with Interlocked).
	/// </summary>
	internal static int axa;

	/// <summary>
	/// Process exit list: begin and end (encoded pointers) and capacity in entries.
	/// </summary>
	internal static delegate*<void>* azj;

	/// <summary>
	/// azn has the same element type as azj, so the two refer to slots of the same kind.
	/// </summary>
	internal static delegate*<void>* azn;

	/// <summary>
	/// Since azk counts entries rather than bytes, the list occupies azk times the pointer size.
	/// For example, 32 entries take 256 bytes in a 64-bit process.
	/// </summary>
	internal static ulong azk;
}
