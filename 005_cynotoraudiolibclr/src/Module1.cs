/*
 * Declares the native entry points the managed audio layer calls: G.711, iLBC and Opus codecs,
 * RTP, RTCP and SRTP, playout, echo cancelling, OpenSSL MAC and cipher routines, COM and
 * threading. It also holds the small managed bodies between them. Codec adapters report
 * capabilities and hand encoding to native converters, and deleting destructors run a native
 * destructor and then free a fixed byte count on request. Pointer-sized slots hold GCHandles that
 * tie native structs to managed objects. Load and unload run through a stage message, an
 * interlocked counter and a reference-counted lock that guards the exit lists.
 */
using cynotor.audiolib.clr;

internal unsafe partial class Module1
{
	/// <summary>
	/// Set to 1 by the first DomainUnload through Interlocked.Exchange, so a later unload event
	/// sees 1 and skips teardown. ResetUninitialized sets it back to 0. FixedAddressValueType keeps
	/// the static at one fixed address for the life of the domain.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int uninitialized;

	/// <summary>
	/// Progress marker for native initialization. ResetNativeProgress returns it to the zero value
	/// of b.Progress.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static b.Progress nativeInitProgress;

	/// <summary>
	/// Progress marker for vtable setup. ResetVtableProgress returns it to zero.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static b.Progress vtableInitProgress;

	/// <summary>
	/// DomainUnload does nothing while this is 0, so an unload event arriving before initialization
	/// is ignored. ResetInitialized sets it to 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int initialized;

	/// <summary>
	/// Cleared to false by ResetIsDefaultDomain.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static bool isDefaultDomain;

	/// <summary>
	/// Per-process initialization progress. ResetPerProcessProgress zeroes it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static b.Progress perProcessInitProgress;

	/// <summary>
	/// Per-domain initialization progress. ResetPerDomainProgress zeroes it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static b.Progress perDomainInitProgress;

	/// <summary>
	/// End of the app-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
	/// so the list starts empty. Both values are stored in EncodePointer form.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the lock object. GetLockHandle returns null while this is null, and
	/// SetLockHandle clears it before handing the new object to bzg.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static void* lockHandle;

	/// <summary>
	/// Counts InitializeLock calls not yet matched by ReleaseLock. It is reset to 0 when the lock
	/// object is first created, and RemoveLockReference calls bzi when it falls back to 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Capacity of the app-domain exit list in entries. Initialization sets 32, which fills the
	/// 256-byte block at 8 bytes per function pointer.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Begin of the app-domain exit list. It holds the EncodePointer form of the AllocHGlobal
	/// block, so a reader must call DecodePointer before dereferencing it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer from the same process. The exit-list pointers set up below are stored
	/// encoded and are usable as addresses only after passing through this call.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll",
		EntryPoint = "DecodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern void* DecodePointer(
		void* _Ptr);

	/// <summary>
	/// Scrambles a pointer value. _initatexit_m and _initatexit_app_domain keep their list begin
	/// pointers only in this form.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll",
		EntryPoint = "EncodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern void* EncodePointer(
		void* _Ptr);

	/// <summary>
	/// Sized array delete. The byte count travels with the pointer; an unsized overload appears
	/// further down.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void DeleteArray(
		void* pointer,
		ulong size);

	/// <summary>
	/// Sized scalar delete. The deleting destructors and tuple holders pass exact object sizes
	/// (120, 200, 336, 376, 384, 504 and 16 bytes), and these must match the size the object was
	/// allocated with.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void delete(
		void* pointer,
		ulong size);

	/// <summary>
	/// A-law to linear decode. The input size is a plain int while the output size goes through a
	/// pointer. The bool result is marshalled as a single byte (U1) to match a C++ bool.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool AlawToLinear(
		byte* codecData,
		int codecDataSize,
		short* linearData,
		uint* linearDataSize);

	/// <summary>
	/// Linear to A-law encode. G711aEncode forwards its arguments here unchanged.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool LinearToAlaw(
		short* linearData,
		int linearDataSize,
		byte* codecData,
		uint* codecDataSize);

	/// <summary>
	/// μ-law to linear decode, with the same pointer and size conventions as the A-law pair.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool UlawToLinear(
		byte* codecData,
		int codecDataSize,
		short* linearData,
		uint* linearDataSize);

	/// <summary>
	/// Linear to μ-law encode. G711uEncode forwards its arguments here unchanged.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool LinearToUlaw(
		short* linearData,
		int linearDataSize,
		byte* codecData,
		uint* codecDataSize);

	/// <summary>
	/// iLBC decode. The encoded length is a 64-bit count and the speech type comes back through the
	/// last pointer.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int WebRtcIlbcfix_Decode(
		iLBC_decinst_t_* decoder,
		byte* encoded,
		ulong length,
		short* decoded,
		short* speechType);

	/// <summary>
	/// iLBC encode of length samples into the encoded byte buffer.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int WebRtcIlbcfix_Encode(
		iLBC_encinst_t_* encoder,
		short* speech,
		ulong length,
		byte* encoded);

	/// <summary>
	/// The Create calls below fill an instance pointer through their double-pointer argument. Init,
	/// Encode, Decode and these Free calls then take that same pointer.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_DecoderFree(
		iLBC_decinst_t_* decoder);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_EncoderFree(
		iLBC_encinst_t_* encoder);

	/// <summary>
	/// Sets up a decoder instance for the given frame length.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_DecoderInit(
		iLBC_decinst_t_* decoder,
		short frameLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_DecoderCreate(
		iLBC_decinst_t_** decoder);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_EncoderInit(
		iLBC_encinst_t_* encoder,
		short frameLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern short WebRtcIlbcfix_EncoderCreate(
		iLBC_encinst_t_** encoder);

	/// <summary>
	/// Opus decode into 16-bit PCM. frameSize bounds the output and decodeFec is passed as an int
	/// flag.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int opus_decode(
		OpusDecoder* decoder,
		byte* data,
		int length,
		short* pcm,
		int frameSize,
		int decodeFec);

	/// <summary>
	/// Opus encode. maxDataBytes caps how much is written to data.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int opus_encode(
		OpusEncoder* encoder,
		short* pcm,
		int frameSize,
		byte* data,
		int maxDataBytes);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void opus_decoder_destroy(
		OpusDecoder* decoder);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void opus_encoder_destroy(
		OpusEncoder* encoder);

	/// <summary>
	/// Returns the decoder and reports its status through the error pointer. opus_decoder_destroy
	/// releases what this returns.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern OpusDecoder* opus_decoder_create(
		int sampleRate,
		int channels,
		int* error);

	/// <summary>
	/// Encoder counterpart with an application mode. The result is released by
	/// opus_encoder_destroy.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern OpusEncoder* opus_encoder_create(
		int sampleRate,
		int channels,
		int application,
		int* error);

	/// <summary>
	/// C memmove. CopyChars and CopySamples pass byte counts here, and overlapping source and
	/// destination ranges are allowed.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* memmove(
		void* destination,
		void* source,
		ulong count);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __std_exception_destroy(
		__std_exception_data* data);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __std_exception_copy(
		__std_exception_data* source,
		__std_exception_data* destination);

	/// <summary>
	/// Raises a native C++ exception object described by throwInfo.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _CxxThrowException(
		void* exceptionObject,
		_s__ThrowInfo* throwInfo);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowStdError(
		sbyte* message);

	/// <summary>
	/// Runtime support for C++ dynamic_cast. isReference selects reference-cast behavior rather
	/// than pointer-cast behavior.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* __RTDynamicCast(
		void* pointer,
		int offset,
		void* sourceType,
		void* targetType,
		int isReference);

	/// <summary>
	/// Runs the RTCP destructor in place. RtcpDeletingDestructor calls this and then frees 200
	/// bytes when asked to.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpDestruct(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp);

	/// <summary>
	/// Constructs an RTCP object in caller-provided memory and returns that same address, with a
	/// callback interface and an enabled flag.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.RTCP.CRtcp* RtcpConstruct(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		Cynotor.AudioLib.RTCP.IRtcp* callback,
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool enabled);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern char* StringBuffer(
		CStringW* text);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void StringDestruct(
		CStringW* text);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern CStringW* StringConstruct(
		CStringW* text);

	/// <summary>
	/// Maps a codec enumeration value to a one-byte payload type.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern byte GetPayloadType(
		Cynotor.Codecs.ECodec codec);

	/// <summary>
	/// The extended-report pointer returned here is the kind PlayoutConstruct accepts as its last
	/// argument.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.RTCP.IRtcpXR* RtcpGetExtendedReport(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp);

	/// <summary>
	/// OpenSSL MAC sequence: EVP_MAC_fetch, EVP_MAC_CTX_new, EVP_MAC_init with key and parameters,
	/// EVP_MAC_update, EVP_MAC_final, then EVP_MAC_CTX_free and EVP_MAC_free. HmacUpdate and
	/// HmacFinal treat a return of 1 as success.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_MAC_final(
		evp_mac_ctx_st* context,
		byte* output,
		ulong* outputLength,
		ulong outputSize);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_MAC_update(
		evp_mac_ctx_st* context,
		byte* data,
		ulong length);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EVP_MAC_CTX_free(
		evp_mac_ctx_st* context);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_MAC_init(
		evp_mac_ctx_st* context,
		byte* key,
		ulong keyLength,
		ossl_param_st* parameters);

	/// <summary>
	/// Builds the terminator entry that closes an OSSL_PARAM array passed to EVP_MAC_init.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern ossl_param_st OSSL_PARAM_construct_end();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern ossl_param_st OSSL_PARAM_construct_utf8_string(
		sbyte* key,
		sbyte* buffer,
		ulong size);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EVP_MAC_free(
		evp_mac_st* mac);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern evp_mac_ctx_st* EVP_MAC_CTX_new(
		evp_mac_st* mac);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern evp_mac_st* EVP_MAC_fetch(
		ossl_lib_ctx_st* library,
		sbyte* algorithm,
		sbyte* properties);

	/// <summary>
	/// OpenSSL cipher sequence: EVP_CIPHER_fetch, EVP_CIPHER_CTX_new, the Encrypt or Decrypt
	/// Init_ex call with key and IV, Update calls, one Final_ex, then EVP_CIPHER_CTX_free and
	/// EVP_CIPHER_free.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_DecryptFinal_ex(
		evp_cipher_ctx_st* context,
		byte* output,
		int* outputLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_DecryptUpdate(
		evp_cipher_ctx_st* context,
		byte* output,
		int* outputLength,
		byte* input,
		int inputLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_EncryptFinal_ex(
		evp_cipher_ctx_st* context,
		byte* output,
		int* outputLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_EncryptUpdate(
		evp_cipher_ctx_st* context,
		byte* output,
		int* outputLength,
		byte* input,
		int inputLength);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_DecryptInit_ex(
		evp_cipher_ctx_st* context,
		evp_cipher_st* cipher,
		engine_st* engine,
		byte* key,
		byte* iv);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int EVP_EncryptInit_ex(
		evp_cipher_ctx_st* context,
		evp_cipher_st* cipher,
		engine_st* engine,
		byte* key,
		byte* iv);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EVP_CIPHER_CTX_free(
		evp_cipher_ctx_st* context);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EVP_CIPHER_free(
		evp_cipher_st* cipher);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern evp_cipher_ctx_st* EVP_CIPHER_CTX_new();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern evp_cipher_st* EVP_CIPHER_fetch(
		ossl_lib_ctx_st* library,
		sbyte* algorithm,
		sbyte* properties);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpConfigure(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		uint value,
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool flag);

	/// <summary>
	/// Processes sampleCount samples in place against the handle that EchoCancellerCreate produced.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EchoCancellerProcess(
		Cynotor.AudioLib.EchoCanceller._Private.CEchoCanceller* echoCanceller,
		void* handle,
		short* samples,
		int sampleCount);

	/// <summary>
	/// Fills samples with sampleCount 16-bit values taken from the playout instance.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void PlayoutGetAudio(
		Cynotor.AudioLib.Playout._Private.CPlayoutInstance* playout,
		uint sampleCount,
		short* samples);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern char* StringChars(
		CStringW* text);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpOnSentPacket(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		uint ssrc,
		uint timestamp,
		ushort sequence,
		uint packets,
		uint octets);

	/// <summary>
	/// Protects a packet in place. The buffer is passed by double pointer and the length by
	/// pointer, with capacity as the buffer bound.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool SrtpProtect(
		Cynotor.AudioLib.SRTP.CSrtp* srtp,
		byte** data,
		uint* length,
		uint capacity);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool RtpHeaderWrite(
		Cynotor.AudioLib.RTP.Header* header,
		byte* buffer,
		uint length);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EchoCancellerReference(
		Cynotor.AudioLib.EchoCanceller._Private.CEchoCanceller* echoCanceller,
		void* handle,
		short* samples);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.SRTP.EAuthentication SrtpGetAuthentication(
		Cynotor.AudioLib.SRTP.CSrtp* srtp);

	/// <summary>
	/// Hands one parsed RTP header and its payload to the playout instance, along with an opaque
	/// reference.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void PlayoutAddPacket(
		Cynotor.AudioLib.Playout._Private.CPlayoutInstance* playout,
		void* reference,
		Cynotor.AudioLib.RTP.Header* header,
		byte* payload);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpOnReceivedPacket(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		Cynotor.AudioLib.RTP.Header* header,
		uint length,
		uint arrivalTime);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool SrtpUnprotect(
		Cynotor.AudioLib.SRTP.CSrtp* srtp,
		Cynotor.AudioLib.RTP.Header* header,
		byte* data,
		uint length);

	/// <summary>
	/// Parses length bytes into a header struct. The bool comes back as a single byte.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool RtpHeaderParse(
		byte* data,
		uint length,
		Cynotor.AudioLib.RTP.Header* header);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpProcess(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		byte* data,
		uint length);

	/// <summary>
	/// Sets authentication, cipher and callback on a constructed SRTP object. Key and salt are
	/// passed as untyped pointers.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool SrtpInitialize(
		Cynotor.AudioLib.SRTP.CSrtp* srtp,
		Cynotor.AudioLib.SRTP.EAuthentication authentication,
		Cynotor.AudioLib.SRTP.ECipher cipher,
		Cynotor.AudioLib.SRTP.ISrtp* callback,
		void* key,
		void* salt);

	/// <summary>
	/// In-place SRTP construction. SrtpDeletingDestructor frees 336 bytes for this object.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.SRTP.CSrtp* SrtpConstruct(
		Cynotor.AudioLib.SRTP.CSrtp* srtp,
		Cynotor.AudioLib.SRTP.ESrtpType type);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void SrtpClose(
		Cynotor.AudioLib.SRTP.CSrtp* srtp);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool PlayoutGetStatistics(
		Cynotor.AudioLib.Playout._Private.CPlayoutInstance* playout,
		Cynotor.AudioLib.Playout._Private.TStatistics* statistics);

	/// <summary>
	/// In-place playout construction with a frame decoder, a sample rate and an extended-report
	/// sink. The deleting destructor frees 120 bytes.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.Playout._Private.CPlayoutInstance* PlayoutConstruct(
		Cynotor.AudioLib.Playout._Private.CPlayoutInstance* playout,
		Cynotor.AudioLib.Playout.IFrameDecoder* decoder,
		uint sampleRate,
		Cynotor.AudioLib.RTCP.IRtcpXR* extendedReport);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void SrtpDestruct(
		Cynotor.AudioLib.SRTP.CSrtp* srtp);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void PlayoutDestruct(
		Cynotor.AudioLib.Playout._Private.CPlayoutInstance* playout);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void DeleteArray(
		void* pointer);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void RtcpSetEnabled(
		Cynotor.AudioLib.RTCP.CRtcp* rtcp,
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool enabled);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EchoCancellerDestroy(
		Cynotor.AudioLib.EchoCanceller._Private.CEchoCanceller* echoCanceller,
		void* handle);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.AudioLib.EchoCanceller._Private.CEchoCanceller* EchoCancellerInstance();

	/// <summary>
	/// Writes a new canceller handle through the handle argument. Process, Reference and Destroy
	/// later take that handle together with the instance from EchoCancellerInstance.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void EchoCancellerCreate(
		Cynotor.AudioLib.EchoCanceller._Private.CEchoCanceller* echoCanceller,
		void** handle,
		int sampleRate,
		int frameSize,
		Cynotor.AudioLib.Configuration.IConfiguration* configuration);

	/// <summary>
	/// Raw operator new. The allocators below use it for blocks smaller than 4096 bytes and hand
	/// larger blocks to bkf.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(
		ulong size);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* NewArray(
		ulong size);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _invoke_watson(
		char* expression,
		char* function,
		char* file,
		uint line,
		ulong reserved);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool StringLess(
		CStringW* left,
		CStringW* right);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Cnd_do_broadcast_at_thread_exit();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern CStringW* StringConstruct(
		CStringW* text,
		CStringW* source);

	/// <summary>
	/// Thread detach and join both take the thread by value and return a thread result code.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern _Thrd_result _Thrd_detach(
		_Thrd_t thread);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void CoUninitialize();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(
		uint milliseconds);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static extern bool StringIsEmpty(
		CStringW* text);

	/// <summary>
	/// COM initialization for the calling thread, paired with CoUninitialize.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int CoInitialize(
		void* reserved);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void StringClear(
		CStringW* text);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern CStringW* StringAssign(
		CStringW* text,
		CStringW* source);

	/// <summary>
	/// Milliseconds since system start as a 64-bit count, so it does not wrap the way a 32-bit tick
	/// count does. GetTickCountMs returns it unchanged.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern ulong GetTickCount64();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern uint _Thrd_id();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern _Thrd_result _Thrd_join(
		_Thrd_t thread,
		int* result);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowCppError(
		int code);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void OutputDebugStringW(
		char* text);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int PropVariantClear(
		tagPROPVARIANT* value);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern CStringW* StringConstruct(
		CStringW* text,
		char* source);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void CoTaskMemFree(
		void* pointer);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int CoCreateInstance(
		_GUID* classId,
		IUnknown* outer,
		uint context,
		_GUID* interfaceId,
		void** instance);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern CStringW* StringAssign(
		CStringW* text,
		char* source);

	/// <summary>
	/// Installs the time and trace interfaces in the native audio layer.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void InitializeAudioLib(
		Cynotor.AudioLib.Time.ITime* time,
		Cynotor.AudioLib.Trace.ITrace* trace);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void CopyBuffer(
		byte* destination,
		byte* source,
		int length);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int QueryStatus();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern Cynotor.Common.CCynotorLibrary* LibraryConstruct(
		Cynotor.Common.CCynotorLibrary* library,
		CStringW* name,
		int flags);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void LibraryDestruct(
		Cynotor.Common.CCynotorLibrary* library);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int QueryCapability();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __ExceptionPtrDestroy(
		void* pointer);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __ExceptionPtrCopy(
		void* destination,
		void* source);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void* _getFiberPtrId();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void** __current_exception_context();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void** __current_exception();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int __FrameUnwindFilter(
		_EXCEPTION_POINTERS* exceptionPointers);

	/// <summary>
	/// Thread-safe static initialization hooks: lock and unlock around the guard check, wait while
	/// another thread initializes, and notify once done.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_wait_v2();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_notify();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_unlock();

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _Init_thread_lock();

	/// <summary>
	/// A-law conversion keeps no per-instance state, so open succeeds without doing any work and
	/// G711aClose has nothing to release.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711aOpen(Codec.G711a* self)
	{
		return true;
	}

	internal static void G711aClose(Codec.G711a* self)
	{
	}

	/// <summary>
	/// self goes unused because the conversion is stateless. All four buffer arguments pass
	/// straight to LinearToAlaw and its result is returned.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711aEncode(Codec.G711a* self,
		short* linearData,
		int linearDataSize,
		byte* codecData,
		uint* codecDataSize)
	{
		return Module1.LinearToAlaw(
			linearData,
			linearDataSize,
			codecData,
			codecDataSize);
	}

	/// <summary>
	/// A-law reports no PLC, and G711aSupportsDtx reports no DTX. Only the Opus adapter returns
	/// true for these queries.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711aSupportsPlc(Codec.G711a* self)
	{
		return false;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711aSupportsDtx(Codec.G711a* self)
	{
		return false;
	}

	/// <summary>
	/// μ-law mirrors the A-law adapter: open succeeds without work and close releases nothing.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711uOpen(Codec.G711u* self)
	{
		return true;
	}

	internal static void G711uClose(Codec.G711u* self)
	{
	}

	/// <summary>
	/// Delegates to LinearToUlaw with the arguments unchanged.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711uEncode(Codec.G711u* self,
		short* linearData,
		int linearDataSize,
		byte* codecData,
		uint* codecDataSize)
	{
		return Module1.LinearToUlaw(
			linearData,
			linearDataSize,
			codecData,
			codecDataSize);
	}

	/// <summary>
	/// μ-law reports neither PLC nor DTX.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711uSupportsPlc(Codec.G711u* self)
	{
		return false;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool G711uSupportsDtx(Codec.G711u* self)
	{
		return false;
	}

	/// <summary>
	/// iLBC also reports neither PLC nor DTX.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IlbcSupportsPlc(Codec.iLBC* self)
	{
		return false;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IlbcSupportsDtx(Codec.iLBC* self)
	{
		return false;
	}

	/// <summary>
	/// Opus is the one adapter that reports both PLC and DTX support.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool OpusSupportsPlc(Codec.Opus* self)
	{
		return true;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool OpusSupportsDtx(Codec.Opus* self)
	{
		return true;
	}

	/// <summary>
	/// Always runs PlayoutDestruct first. The 120-byte block is freed only when bit 0 of flags is
	/// set: flags 1 destroys and frees, while flags 0 destroys and leaves the memory to its owner.
	/// self is returned in both cases.
	/// </summary>
	internal static void* PlayoutDeletingDestructor(Cynotor.AudioLib.Playout._Private.CPlayoutInstance* self,
		uint flags)
	{
		Module1.PlayoutDestruct(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 120UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// Same two-step pattern for SRTP: destruct, then free 336 bytes only when bit 0 of flags is
	/// set.
	/// </summary>
	internal static void* SrtpDeletingDestructor(Cynotor.AudioLib.SRTP.CSrtp* self,
		uint flags)
	{
		Module1.SrtpDestruct(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 336UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// Maps a count onto a level from 10 down to 1. Counts at or below the level-10 threshold give
	/// 10, counts at or above the level-0 threshold give 1, and counts in between fall off
	/// linearly. self goes unused.
	/// </summary>
	internal static uint GetQualityLevel(NativeAudio.MediaAdapter* self,
		uint uiParameterCount,
		uint uiParameter0Value,
		uint uiParameter10Value)
	{
		if (uiParameterCount <= uiParameter10Value)
		{
			return 10;
		}
		// This test is reached only when count is above uiParameter10Value. If the two thresholds
		// are equal or reversed, any such count also meets this test, so the division below is not
		// reached.
		if (uiParameterCount >= uiParameter0Value)
		{
			return 1;
		}
		// Here uiParameter10Value < count < uiParameter0Value, so the divisor is at least 2 and
		// the quotient is 0 to 9, giving a result from 10 down to 1. Example: thresholds 10 and 20
		// with count 15 give 10 - (5*10/10) = 5.
		return 10 - ((uiParameterCount - uiParameter10Value) * 10 / (uiParameter0Value - uiParameter10Value));
	}

	/// <summary>
	/// pSystemReference is the MAC context itself. A null context returns false without calling
	/// OpenSSL, which happens for example after HmacFinal has cleared it.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool HmacUpdate(NativeAudio.MediaAdapter* self,
		void* pSystemReference,
		byte* pInputData,
		uint uiInputDataLength)
	{
		if (pSystemReference == null)
		{
			return false;
		}
		// True only when EVP_MAC_update returns exactly 1. The 32-bit input length is widened to
		// the 64-bit length OpenSSL expects.
		return (Module1.EVP_MAC_update(((evp_mac_ctx_st*)pSystemReference), pInputData, ((ulong)uiInputDataLength)) == 1);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool HmacFinal(NativeAudio.MediaAdapter* self,
		void** pSystemReference,
		byte* pOutputData)
	{
		// The context is read out of the caller's slot so the slot can be cleared after the free
		// below.
		evp_mac_ctx_st* pMac = *((evp_mac_ctx_st**)pSystemReference);
		if (pMac == null)
		{
			return false;
		}
		// Output size is fixed at 20 bytes, so pOutputData must hold at least 20. The written
		// length is not requested (null), and only the success flag comes back.
		bool bResult = (Module1.EVP_MAC_final(pMac, pOutputData, null, 20UL) == 1);
		// The context is freed whatever final returned. The slot is then nulled so a later
		// HmacUpdate or HmacFinal with the same reference returns false instead of touching freed
		// memory.
		Module1.EVP_MAC_CTX_free(pMac);
		*((void**)pSystemReference) = null;
		return ((byte)(bResult ? 1 : 0) != unchecked((byte)(0)));
	}

	/// <summary>
	/// bcu runs first. The 504-byte block is freed only when bit 0 of flags is set, and self is
	/// returned either way.
	/// </summary>
	internal static void* MediaAdapterDeletingDestructor(NativeAudio.MediaAdapter* self,
		uint flags)
	{
		Module1.bcu(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 504UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// The map is destroyed through its tree representation, which lives at the same address.
	/// </summary>
	internal static void MapDestructor(std.dv* self)
	{
		Module1.TreeDestructor(((std.eb*)self));
	}

	internal static void* RtcpDeletingDestructor(Cynotor.AudioLib.RTCP.CRtcp* self,
		uint flags)
	{
		Module1.RtcpDestruct(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 200UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// Reads the block pointer stored in the first pointer-sized field of self.
	/// </summary>
	internal static Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportBlock* ExtendedReportValue(std.dw* self)
	{
		return (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportBlock**)self));
	}

	internal static Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock* VoipMetricsValue(std.dx* self)
	{
		return (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock**)self));
	}

	/// <summary>
	/// Pre-increment: bhf advances the iterator in place and the same iterator is returned.
	/// </summary>
	internal static std.dy* MapIteratorIncrement(std.dy* self)
	{
		Module1.bhf(((std.ea*)self));
		return self;
	}

	/// <summary>
	/// A tree node's value sits 32 bytes past the node address held in the iterator's first field.
	/// </summary>
	internal static std.dz* MapIteratorValue(std.dy* self)
	{
		return (std.dz*)((byte*)(*((void**)self)) + 32);
	}

	/// <summary>
	/// The same address is passed as both tree data and node allocator; TreeData and TreeAllocator
	/// below also return self unchanged.
	/// </summary>
	internal static void TreeDestructor(std.eb* self)
	{
		Module1.bgy(((std.ep*)self), ((std.eq*)self));
	}

	/// <summary>
	/// A vector's first pointer-sized field is its data pointer.
	/// </summary>
	internal static short* VectorData(std.ec* self)
	{
		return (*((short**)self));
	}

	internal static void VectorDestructor(std.ec* self)
	{
		Module1.bhl(self);
	}

	/// <summary>
	/// The allocator is stateless, so construction returns self with nothing to set up.
	/// </summary>
	internal static std.ed* AllocatorConstruct(std.ed* self)
	{
		return self;
	}

	/// <summary>
	/// The slot must already hold a handle from EnvironmentHandleConstruct. Only the handle's
	/// target changes, so reassigning allocates no new handle.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ee* EnvironmentHandleAssign(ee* self,
		NativeAudio.IEnvironment value)
	{
		// The slot's first pointer-sized field holds the GCHandle's IntPtr, which the explicit
		// conversion turns back into a handle.
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		gcHandle.Target = value;
		return self;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void EnvironmentHandleFree(ee* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle wrapper = (System.Runtime.InteropServices.GCHandle)(intPtr);
		wrapper.Free();
		*((void**)self) = null;
	}

	/// <summary>
	/// Allocates a GCHandle with a null target. The handle is in place before
	/// EnvironmentHandleAssign later sets the object.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ee* EnvironmentHandleConstruct(ee* self)
	{
		System.IntPtr gcAddress = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(((object)null))));
		*((void**)self) = (gcAddress.ToPointer());
		return self;
	}

	/// <summary>
	/// Returns the handle's target as Media. A null target stays null, and a target of another type
	/// makes the cast throw InvalidCastException. MediaHandleTarget below does exactly the same.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static NativeAudio.Media MediaHandleGet(ef* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		return ((NativeAudio.Media)(gcHandle.Target));
	}

	[System.Security.SecuritySafeCritical]
	internal static NativeAudio.Media MediaHandleTarget(ef* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		return ((NativeAudio.Media)(gcHandle.Target));
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static ef* MediaHandleAssign(ef* self,
		NativeAudio.Media value)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		gcHandle.Target = value;
		return self;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void MediaHandleFree(ef* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle wrapper = (System.Runtime.InteropServices.GCHandle)(intPtr);
		wrapper.Free();
		*((void**)self) = null;
	}

	/// <summary>
	/// Unlike the environment slot, the handle is allocated already pointing at value, so no
	/// separate assign step is needed.
	/// </summary>
	internal static ef* MediaHandleConstruct(ef* self,
		NativeAudio.Media value)
	{
		System.IntPtr gcAddress = (System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(value));
		*((void**)self) = (gcAddress.ToPointer());
		return self;
	}

	/// <summary>
	/// Negated equality of the node pointers held in the first field of each iterator.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool PacketIteratorNotEqual(std.eg* self,
		std.eg* _Right)
	{
		return ((byte)(((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket***)_Right)) ? 1 : 0) == unchecked((byte)(0)))
			? 1 : 0)) != unchecked((byte)(0));
	}

	internal static Cynotor.AudioLib.RTCP.CRtcpPacket* PacketIteratorValue(std.eg* self)
	{
		// A list node's value sits 16 bytes past the node address.
		return (Cynotor.AudioLib.RTCP.CRtcpPacket*)((byte*)(*((void**)self)) + 16);
	}

	/// <summary>
	/// Copies the node pointer from self into result and returns result, not self.
	/// </summary>
	internal static std.eg* PacketIteratorCopy(std.eh* self,
		std.eg* result)
	{
		*((void**)result) = (*((void**)self));
		return result;
	}

	/// <summary>
	/// Same not-equal test as PacketIteratorNotEqual, over the VoIP-metrics list.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool VoipIteratorNotEqual(std.ei* self,
		std.ei* _Right)
	{
		return ((byte)(((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock***)_Right))
			? 1 : 0) == unchecked((byte)(0))) ? 1 : 0)) != unchecked((byte)(0));
	}

	/// <summary>
	/// VoIP-metrics list value, 16 bytes past the node address.
	/// </summary>
	internal static std.dw* VoipIteratorValue(std.ei* self)
	{
		return (std.dw*)((byte*)(*((void**)self)) + 16);
	}

	internal static std.ei* VoipIteratorCopy(std.ej* self,
		std.ei* result)
	{
		*((void**)result) = (*((void**)self));
		return result;
	}

	/// <summary>
	/// Same not-equal test over the report-block list.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool ReportIteratorNotEqual(std.ek* self,
		std.ek* _Right)
	{
		return ((byte)(((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock***)_Right))
			? 1 : 0) == unchecked((byte)(0))) ? 1 : 0)) != unchecked((byte)(0));
	}

	/// <summary>
	/// Report-block list value, 16 bytes past the node address.
	/// </summary>
	internal static Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock* ReportIteratorValue(std.ek* self)
	{
		return (Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock*)((byte*)(*((void**)self)) + 16);
	}

	internal static std.ek* ReportIteratorCopy(std.el* self,
		std.ek* result)
	{
		*((void**)result) = (*((void**)self));
		return result;
	}

	/// <summary>
	/// Construction and StringAssignChars share one path: bht receives the characters and the count
	/// that bil derives from the same pointer.
	/// </summary>
	internal static std.em* StringConstructChars(std.em* self,
		char* _Ptr)
	{
		return Module1.bht(self, _Ptr, (ulong)Module1.bil(_Ptr));
	}

	/// <summary>
	/// Only the node pointer is stored; the list argument goes unused, here and in the other
	/// iterator constructors.
	/// </summary>
	internal static std.dy* MapIteratorConstruct(std.dy* self,
		std.eo* node,
		std.ep* list)
	{
		*((void**)self) = node;
		return self;
	}

	internal static short* UnfancyShort(short* _Ptr)
	{
		return _Ptr;
	}

	internal static Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock* VoipMetricsEntry(std.en* self)
	{
		return (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock**)self));
	}

	internal static Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportBlock* ExtendedReportEntry(std.es* self)
	{
		return (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportBlock**)self));
	}

	/// <summary>
	/// Uses the same 32-byte node offset as MapIteratorValue.
	/// </summary>
	internal static std.dz* TreeIteratorValue(std.ea* self)
	{
		return (std.dz*)((byte*)(*((void**)self)) + 32);
	}

	internal static std.ea* TreeIteratorConstruct(std.ea* self,
		std.eo* _Pnode,
		std.ep* _Plist)
	{
		*((void**)self) = _Pnode;
		return self;
	}

	internal static std.ep* TreeData(std.eb* self)
	{
		return (std.ep*)self;
	}

	internal static std.eq* TreeAllocator(std.eb* self)
	{
		return (std.eq*)self;
	}

	/// <summary>
	/// Direct equality of the stored node pointers, the positive form of PacketIteratorNotEqual.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool PacketIteratorEqual(std.eg* self,
		std.eg* _Right)
	{
		return ((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket***)_Right)) ? 1 : 0) != unchecked((byte)(0)));
	}

	internal static std.eg* PacketIteratorConstruct(std.eg* self,
		std.eu* _Pnode,
		std.ev* _Plist)
	{
		*((void**)self) = _Pnode;
		return self;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool VoipIteratorEqual(std.ei* self,
		std.ei* _Right)
	{
		return ((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock***)_Right))
			? 1 : 0) != unchecked((byte)(0)));
	}

	internal static std.ei* VoipIteratorConstruct(std.ei* self,
		std.ew* _Pnode,
		std.ex* _Plist)
	{
		*((void**)self) = _Pnode;
		return self;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool ReportIteratorEqual(std.ek* self,
		std.ek* _Right)
	{
		return ((byte)((*((Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock***)self)) == (*((Cynotor.AudioLib.RTCP.CRtcpPacket.TReportBlock***)_Right))
			? 1 : 0) != unchecked((byte)(0)));
	}

	internal static std.ek* ReportIteratorConstruct(std.ek* self,
		std.ey* _Pnode,
		std.ez* _Plist)
	{
		*((void**)self) = _Pnode;
		return self;
	}

	internal static std.em* StringAssignChars(std.em* self,
		char* _Ptr)
	{
		return Module1.bht(self, _Ptr, (ulong)Module1.bil(_Ptr));
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static std.ed* AllocatorAssign(std.ed* self,
		std.ed* other)
	{
		return self;
	}

	/// <summary>
	/// Frees one 64-byte node, the size NodeAllocate uses per node. The allocator argument is not
	/// used.
	/// </summary>
	internal static void NodeDeallocate(std.eq* _Al,
		std.eo* _Ptr)
	{
		Module1.delete(((void*)_Ptr), 64UL);
	}

	internal static std.ed* ForwardAllocator(std.ed* _Arg)
	{
		return _Arg;
	}

	internal static std.ep* ForwardTreeData(std.ep* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// 16-bit integers need no destruction, so the range is left untouched.
	/// </summary>
	internal static void DestroyShortRange(short* _First,
		short* _Last,
		std.ed* _Al)
	{
	}

	internal static std.eq* NodeAllocator(std.fb* self)
	{
		return (std.eq*)self;
	}

	/// <summary>
	/// Stores the node returned by biw, built from self viewed as node allocator, into the tree's
	/// first field.
	/// </summary>
	internal static void TreeAllocHead(std.eb* self)
	{
		*((std.ep**)self) = Module1.biw(((std.eq*)self));
	}

	/// <summary>
	/// bhl runs only when a node is still held, so an empty holder destroys nothing.
	/// </summary>
	internal static void NodeHolderDestructor(std.fd* self)
	{
		ulong p = (ulong)(*((std.eo**)self));
		if (p != 0UL)
		{
			Module1.bhl(p);
		}
	}

	internal static std.ed* VectorAllocator(std.ec* self)
	{
		return (std.ed*)self;
	}

	/// <summary>
	/// A request above VectorMaxSize goes to bje; other requests go to bjf. Example: 2^63 elements
	/// exceeds the 2^63-1 limit.
	/// </summary>
	internal static void VectorReserve(std.ec* self,
		ulong _Newcapacity)
	{
		if (_Newcapacity > Module1.VectorMaxSize(self))
		{
			Module1.bje();
		}
		Module1.bjf(self, _Newcapacity);
	}

	/// <summary>
	/// Writes the new value and returns the old one. The source slot keeps its value.
	/// </summary>
	internal static std.eo* ExchangeNode(std.eo** _Val,
		std.eo** _New_val)
	{
		std.eo* _Result = (*((std.eo**)_Val));
		*((std.eo**)_Val) = (*((std.eo**)_New_val));
		return _Result;
	}

	internal static void DestroyNodePointer(std.eo** _Obj)
	{
	}

	internal static short* ToAddressShort(short* _Ptr)
	{
		return _Ptr;
	}

	internal static short* ReadShortPointer(short** _Val)
	{
		return (*((short**)_Val));
	}

	internal static std.et* ForwardComparator(std.et* _Arg)
	{
		return _Arg;
	}

	internal static std._Zero_then_variadic_args_t* ForwardZeroArgs(std._Zero_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	internal static void NodeScopeDestructor(std.ff* self)
	{
	}

	internal static std.ed* PairAllocator(std.er* self)
	{
		return (std.ed*)self;
	}

	/// <summary>
	/// 2^63-1, the largest element count whose 2-byte size still fits in 64 bits.
	/// </summary>
	internal static ulong VectorMaxSize(std.ec* self)
	{
		return 9223372036854775807UL;
	}

	/// <summary>
	/// _Count counts 2-byte characters, so the byte count is doubled. memmove allows the ranges to
	/// overlap. Returns the destination.
	/// </summary>
	internal static char* CopyChars(char* _First1,
		char* _First2,
		ulong _Count)
	{
		Module1.memmove(((void*)_First1), ((void*)_First2), (_Count * ((ulong)2)));
		return _First1;
	}

	internal static std.dz* ForwardMapValue(std.dz* _Val)
	{
		return _Val;
	}

	internal static void ConstructNodePointer(std.eo** _Obj,
		std.eo** source)
	{
		*((std.eo**)_Obj) = (*((std.eo**)source));
	}

	/// <summary>
	/// The count is read through the pointer and passed to ShortAllocate.
	/// </summary>
	internal static short* VectorAllocate(std.ed* _Al,
		ulong* _Count)
	{
		return Module1.ShortAllocate(_Al, (ulong)(*((std.eo**)_Count)));
	}

	/// <summary>
	/// Allocates _Count tree nodes of 64 bytes each through the same size-based choice of allocator
	/// used for shorts and chars.
	/// </summary>
	internal static std.eo* NodeAllocate(std.eq* self,
		ulong _Count)
	{
		// 288230376151711743 is 2^58-1, the largest count whose size times 64 fits in 64 bits.
		// Larger counts go to bks.
		if (_Count > 288230376151711743UL)
		{
			Module1.bks();
		}
		ulong _Size = _Count * ((ulong)64);
		std.eo* _Result;
		// Zero bytes give null. Sizes of 4096 and up go to bkf and smaller ones to @new. Example:
		// count 1 is 64 bytes via @new, and count 64 is 4096 bytes via bkf.
		if (_Size == 0UL)
		{
			_Result = (std.eo*)0;
		}
		else if (_Size >= 4096UL)
		{
			_Result = ((std.eo*)Module1.bkf(
				_Size));
		}
		else
		{
			_Result = ((std.eo*)Module1.@new(
				_Size));
		}
		return _Result;
	}

	internal static std.eq* NodeAllocatorConstruct(std.eq* self)
	{
		return self;
	}

	/// <summary>
	/// Element limit for the 2-byte allocator, equal to VectorMaxSize.
	/// </summary>
	internal static ulong AllocatorMaxSize(std.ed* allocator)
	{
		return 9223372036854775807UL;
	}

	internal static std.ed* VectorAllocatorConst(std.ec* self)
	{
		return (std.ed*)self;
	}

	internal static std.eo** AddressOfNodePointer(std.eo** _Val)
	{
		return _Val;
	}

	internal static std.eo** ForwardNodePointer(std.eo** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same overflow check as NodeAllocate, but it only computes the byte size without allocating.
	/// </summary>
	internal static ulong NodeByteSize(ulong _Count)
	{
		if (_Count > 288230376151711743UL)
		{
			Module1.bks();
		}
		return _Count * ((ulong)64);
	}

	internal static std.ed* PairAllocatorConst(std.er* self)
	{
		return (std.ed*)self;
	}

	/// <summary>
	/// Allocates _Count 16-bit samples with the zero, small and large split used by NodeAllocate.
	/// </summary>
	internal static short* ShortAllocate(std.ed* self,
		ulong _Count)
	{
		// Counts above 2^63-1 go to bks, so count*2 cannot exceed 64 bits. Example: 2047 samples
		// are 4094 bytes via @new, and 2048 are 4096 bytes via bkf.
		if (_Count > 9223372036854775807UL)
		{
			Module1.bks();
		}
		ulong _Size = _Count * ((ulong)2);
		short* _Result;
		if (_Size == 0UL)
		{
			_Result = (short*)0;
		}
		else if (_Size >= 4096UL)
		{
			_Result = ((short*)Module1.bkf(
				_Size));
		}
		else
		{
			_Result = ((short*)Module1.@new(
				_Size));
		}
		return _Result;
	}

	/// <summary>
	/// RTCP callbacks with empty bodies: VoIP metrics, received and sent compounds are accepted and
	/// dropped.
	/// </summary>
	internal static void RtcpOnVoipMetrics(Cynotor.AudioLib.RTCP.IRtcp* self,
		Cynotor.AudioLib.RTCP.CRtcp* pRtcp,
		void* pClientReference,
		Cynotor.AudioLib.RTCP.CRtcpPacket.TExtendedReportVoIPMetricsBlock* pVoipMetrics)
	{
	}

	internal static void RtcpOnReceived(Cynotor.AudioLib.RTCP.IRtcp* self,
		Cynotor.AudioLib.RTCP.CRtcp* pRtcp,
		void* pClientReference,
		Cynotor.AudioLib.RTCP.CRtcpCompound* cRtcp)
	{
	}

	internal static void RtcpOnSent(Cynotor.AudioLib.RTCP.IRtcp* self,
		Cynotor.AudioLib.RTCP.CRtcp* pRtcp,
		void* pClientReference,
		Cynotor.AudioLib.RTCP.CRtcpCompound* cRtcp)
	{
	}

	/// <summary>
	/// Placement form: returns _Where and ignores the size, so no memory is allocated.
	/// </summary>
	internal static void* @new(ulong _Size,
		void* _Where)
	{
		return _Where;
	}

	internal static char** AddressOfCharPointer(char** _Val)
	{
		return _Val;
	}

	internal static char** ForwardCharPointer(char** _Arg)
	{
		return _Arg;
	}

	internal static void ConstructCharPointer(char** _Obj,
		char** source)
	{
		*((void**)_Obj) = (*((void**)source));
	}

	internal static void* AllocateBytes(ulong _Bytes)
	{
		return Module1.@new(_Bytes);
	}

	internal static void* AllocateBytesChecked(ulong _Bytes)
	{
		if (_Bytes == 0UL)
		{
			return (void*)0;
		}
		if (_Bytes >= 4096UL)
		{
			return ((void*)Module1.bkf(_Bytes));
		}
		return Module1.@new(_Bytes);
	}

	/// <summary>
	/// Checks a character count and returns its byte size, two bytes per char.
	/// </summary>
	internal static ulong CharByteSize(ulong _Count)
	{
		if (_Count > 9223372036854775807UL)
		{
			Module1.bks();
		}
		return _Count * ((ulong)2);
	}

	/// <summary>
	/// Same overflow check and size-based branching as ShortAllocate, for 2-byte characters.
	/// </summary>
	internal static char* CharAllocate(std.fv* self,
		ulong _Count)
	{
		if (_Count > 9223372036854775807UL)
		{
			Module1.bks();
		}
		ulong _Size = _Count * ((ulong)2);
		char* _Result;
		if (_Size == 0UL)
		{
			_Result = (char*)0;
		}
		else if (_Size >= 4096UL)
		{
			_Result = ((char*)Module1.bkf(
				_Size));
		}
		else
		{
			_Result = ((char*)Module1.@new(
				_Size));
		}
		return _Result;
	}

	internal static char* CharAllocateCount(std.fv* _Al,
		ulong* _Count)
	{
		return Module1.CharAllocate(_Al, (ulong)(*((std.em**)_Count)));
	}

	internal static char* CharAllocateCapacity(std.fv* _Al,
		ulong* _Capacity)
	{
		*_Capacity = *_Capacity + 1;
		ulong _Bytes = *_Capacity;
		char* _Result = Module1.CharAllocate(_Al, _Bytes);
		*_Capacity = *_Capacity - 1;
		return _Result;
	}

	internal static ulong CharAllocatorMaxSize(std.fv* allocator)
	{
		return 9223372036854775807UL;
	}

	internal static std.fv* StringAllocatorFromPair(std.fx* self)
	{
		return (std.fv*)self;
	}

	internal static std.fv* StringAllocator(std.em* self)
	{
		return (std.fv*)self;
	}

	/// <summary>
	/// MaxOf and MinOf return pointers to the pointed-to values, not the values themselves. Both
	/// pick _Left when the values are equal.
	/// </summary>
	internal static ulong* MaxOf(ulong* _Left,
		ulong* _Right)
	{
		ulong* _Result;
		if ((*((std.em**)_Left)) >= (*((std.em**)_Right)))
		{
			_Result = _Left;
		}
		else
		{
			_Result = _Right;
		}
		return _Result;
	}

	internal static ulong* MinOf(ulong* _Left,
		ulong* _Right)
	{
		ulong* _Result;
		if ((*((std.em**)_Right)) >= (*((std.em**)_Left)))
		{
			_Result = _Left;
		}
		else
		{
			_Result = _Right;
		}
		return _Result;
	}

	/// <summary>
	/// Largest signed 64-bit difference, 2^63-1.
	/// </summary>
	internal static long MaxDifference()
	{
		return 9223372036854775807L;
	}

	/// <summary>
	/// 2^63-2, one below CharAllocate's limit. CharAllocateCapacity adds 1, so a full-size capacity
	/// still passes the 2^63-1 check.
	/// </summary>
	internal static ulong StringMaxSize(std.em* self)
	{
		return 9223372036854775806UL;
	}

	/// <summary>
	/// Always false at run time, so callers take the non-constant branch.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsConstantEvaluated()
	{
		return false;
	}

	internal static ulong ConvertSize(ulong _Len)
	{
		return _Len;
	}

	/// <summary>
	/// Iterator and container bookkeeping stubs: adopt, proxy release, proxy setup and orphaning do
	/// nothing, because these container bases track no iterators.
	/// </summary>
	internal static void IteratorBaseAdopt(std._Iterator_base0* self,
		void* container)
	{
	}

	internal static void FakeProxyRelease(std._Fake_proxy_ptr_impl* self)
	{
	}

	internal static std._Fake_proxy_ptr_impl* FakeProxyConstruct(std._Fake_proxy_ptr_impl* self,
		std._Fake_allocator* allocator,
		std._Container_base0* container)
	{
		return self;
	}

	internal static void ContainerAllocProxy(std._Container_base0* self,
		std._Fake_allocator* allocator)
	{
	}

	internal static void StringValueConstruct(std.fy* self)
	{
	}

	internal static std.fv* CharAllocatorConstruct(std.fv* self)
	{
		return self;
	}

	internal static char* ForwardChars(char* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// The string's character pointer comes from cqn applied to its value part.
	/// </summary>
	internal static char* StringData(std.em* self)
	{
		return Module1.cqn(((std.fy*)self));
	}

	internal static void StringBufferConstruct(std.fy._Bxty* self)
	{
	}

	internal static void StringValueDestructor(std.fy* self)
	{
	}

	internal static void StringPairConstruct(std.fx* self)
	{
	}

	internal static void ContainerOrphanAll(std._Container_base0* self)
	{
	}

	internal static std.fv* StringAllocatorFromPairConst(std.fx* self)
	{
		return (std.fv*)self;
	}

	internal static std.fv* StringAllocatorConst(std.em* self)
	{
		return (std.fv*)self;
	}

	internal static void DestroyCharPointer(char** _Obj)
	{
	}

	internal static void StringBufferDestructor(std.fy._Bxty* self)
	{
	}

	/// <summary>
	/// Copies one 16-bit code unit.
	/// </summary>
	internal static void AssignChar(char* _Left,
		char* _Right)
	{
		*((ushort*)_Left) = (*((ushort*)_Right));
	}

	/// <summary>
	/// The filter's first byte works as a flag, and construction clears it.
	/// </summary>
	internal static AudioLowPassFilter* FilterConstruct(AudioLowPassFilter* self)
	{
		*((sbyte*)self) = ((sbyte)0);
		return self;
	}

	/// <summary>
	/// Clears the flag only when it is set, which leaves the byte 0 either way. FilterDestructor
	/// below does the same.
	/// </summary>
	internal static void FilterReset(AudioLowPassFilter* self)
	{
		if ((*((byte*)self)) != 0UL)
		{
			*((sbyte*)self) = ((sbyte)0);
		}
	}

	internal static void FilterDestructor(AudioLowPassFilter* self)
	{
		if ((*((byte*)self)) != 0UL)
		{
			*((sbyte*)self) = ((sbyte)0);
		}
	}

	/// <summary>
	/// bnc runs first. The 384-byte block is freed only when bit 0 of flags is set.
	/// </summary>
	internal static void* CaptureDeletingDestructor(NativeAudio.Audio.Capture._Private.CCapture* self,
		uint flags)
	{
		Module1.bnc(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 384UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// Inserts through the tree view of the map. bns writes into result, which is returned.
	/// </summary>
	internal static std.gq* MapInsert(std.dv* self,
		std.gq* result,
		std.gp* _Val)
	{
		Module1.bns(((std.eb*)self), result, _Val);
		return result;
	}

	/// <summary>
	/// bnx binds the capture method and the capture pointer into the binder.
	/// </summary>
	internal static std.gr* CaptureBinderConstruct(std.gr* self,
		a.gs* _Func,
		NativeAudio.Audio.Capture._Private.CCapture** capture)
	{
		Module1.bnx(self, _Func, capture);
		return self;
	}

	/// <summary>
	/// bnw starts the thread object from the binder.
	/// </summary>
	internal static std.thread* CaptureThreadConstruct(std.thread* self,
		std.gr* _Fx)
	{
		Module1.bnw(self, _Fx);
		return self;
	}

	internal static CStringW* ForwardString(CStringW* _Arg)
	{
		return _Arg;
	}

	internal static std.gp* ForwardMapEntry(std.gp* _Arg)
	{
		return _Arg;
	}

	internal static a.gs* ForwardCaptureMethod(a.gs* _Arg)
	{
		return _Arg;
	}

	internal static NativeAudio.Audio.Capture._Private.CCapture** ForwardCapturePointer(NativeAudio.Audio.Capture._Private.CCapture** _Arg)
	{
		return _Arg;
	}

	internal static std.gr* ForwardCaptureBinder(std.gr* _Arg)
	{
		return _Arg;
	}

	internal static std.gt* TreeConstIteratorConstruct(std.gt* self,
		std.eo* node,
		std.ep* list)
	{
		*((std.eo**)self) = node;
		return self;
	}

	internal static std.gu* TreeNodeIteratorConstruct(std.gu* self,
		std.eo* node,
		std.ep* list)
	{
		*((std.eo**)self) = node;
		return self;
	}

	/// <summary>
	/// Hands the tuple to the caller and nulls the slot, so CaptureTupleDestructor no longer
	/// deletes it.
	/// </summary>
	internal static std.gy* CaptureTupleRelease(std.gw* self)
	{
		std.gy* retVal = (*((std.gy**)self));
		*((std.gy**)self) = (std.gy*)0;
		return retVal;
	}

	/// <summary>
	/// Reads the tuple pointer without giving up ownership.
	/// </summary>
	internal static std.gy* CaptureTupleGet(std.gw* self)
	{
		return (*((std.gy**)self));
	}

	/// <summary>
	/// Deletes the 16-byte tuple only if it is still owned, that is, if it was not released.
	/// </summary>
	internal static void CaptureTupleDestructor(std.gw* self)
	{
		ulong p = (ulong)(*((std.gy**)self));
		if (p != 0UL)
		{
			Module1.delete((void*)p, 16UL);
		}
	}

	/// <summary>
	/// Copies the capture pointer value itself, not the capture object.
	/// </summary>
	internal static std.gz* CaptureArgsConstruct(std.gz* self,
		NativeAudio.Audio.Capture._Private.CCapture** _This_arg)
	{
		*((void**)self) = (*((void**)_This_arg));
		return self;
	}

	internal static std.gt* ForwardTreeIterator(std.gt* _Arg)
	{
		return _Arg;
	}

	internal static bool* ForwardBool(bool* _Arg)
	{
		return _Arg;
	}

	internal static std.gw* CaptureTupleConstruct(std.gw* self,
		std.gy* _Ptr)
	{
		*((std.gy**)self) = _Ptr;
		return self;
	}

	/// <summary>
	/// The tuple and the binder share an address, so the cast reinterprets the tuple in place.
	/// </summary>
	internal static std.gr* CaptureTupleBinder(std.gy* _Tuple)
	{
		return (std.gr*)_Tuple;
	}

	internal static std.gr* MoveCaptureBinder(std.gr* _Arg)
	{
		return _Arg;
	}

	internal static std.hc* ThreadIndicesConstruct(std.hc* self)
	{
		return self;
	}

	/// <summary>
	/// boe destroys the binder.
	/// </summary>
	internal static void CaptureBinderDestroy(std.gr* _Obj)
	{
		Module1.boe(_Obj);
	}

	/// <summary>
	/// Stores the new tuple pointer and returns the previous one.
	/// </summary>
	internal static std.gy* ExchangeCaptureTuple(std.gy** _Val,
		void** _New_val)
	{
		std.gy* _Result = (*((std.gy**)_Val));
		*((std.gy**)_Val) = (std.gy*)(*((void**)_New_val));
		return _Result;
	}

	/// <summary>
	/// A map entry's key sits at its start, so the entry address is the key address.
	/// </summary>
	internal static CStringW* MapEntryKey(std.gp* _Val)
	{
		return (CStringW*)_Val;
	}

	internal static std.hg* CaptureTupleDeleter(std.hf* self)
	{
		return (std.hg*)self;
	}

	/// <summary>
	/// Frees one 16-byte tuple, the same size as CaptureTupleDestructor.
	/// </summary>
	internal static void CaptureTupleDelete(std.hg* self,
		std.gy* _Ptr)
	{
		Module1.delete(((void*)_Ptr), 16UL);
	}

	internal static a.gs* CaptureBinderMethod(std.gx* self)
	{
		return (a.gs*)self;
	}

	/// <summary>
	/// The invoker is destroyed through bpw.
	/// </summary>
	internal static void CaptureInvokerDestructor(std.hh* self)
	{
		Module1.bpw((std.hd*)self);
	}

	internal static NativeAudio.Audio.Capture._Private.CCapture** CaptureArgsPointer(std.gz* _Tuple)
	{
		return (NativeAudio.Audio.Capture._Private.CCapture**)_Tuple;
	}

	internal static std.hc* ForwardIndices(std.hc* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns the capture pointer address; the index argument is not used.
	/// </summary>
	internal static NativeAudio.Audio.Capture._Private.CCapture** CaptureArgsGet(
		NativeAudio.Audio.Capture._Private.CCapture** _Tid,
		std.hc* _Ut)
	{
		return _Tid;
	}

	internal static std.gz* CaptureArgsConstructExact(std.gz* self,
		std._Exact_args_t tag,
		NativeAudio.Audio.Capture._Private.CCapture** _This_arg)
	{
		*((void**)self) = (*((void**)_This_arg));
		return self;
	}

	internal static CStringW* MapValueKey(std.dz* _Val)
	{
		return (CStringW*)_Val;
	}

	internal static std.eo** MoveNodePointer(std.eo** _Arg)
	{
		return _Arg;
	}

	internal static bool* ForwardBoolArg(bool* _Arg)
	{
		return _Arg;
	}

	internal static void AssignNodePointer(std.eo** _Obj,
		std.eo** source)
	{
		*((std.eo**)_Obj) = (*((std.eo**)source));
	}

	internal static std.eo** ForwardNodePointerArg(std.eo** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Takes the tuple pointer from the caller's slot; the tag argument only selects this overload.
	/// </summary>
	internal static std.hf* CaptureTupleHolderConstruct(std.hf* self,
		std._Zero_then_variadic_args_t tag,
		std.gy** tuple)
	{
		*((std.gy**)self) = (*((std.gy**)tuple));
		return self;
	}

	internal static std.eo* ExchangeNodeVoid(std.eo** _Val,
		void** _New_val)
	{
		std.eo* _Result = (*((std.eo**)_Val));
		*((std.eo**)_Val) = (std.eo*)(*((void**)_New_val));
		return _Result;
	}

	internal static std.ep* TreeDataConst(std.eb* self)
	{
		return (std.ep*)self;
	}

	internal static std.et* TreeComparator(std.eb* self)
	{
		return (std.et*)self;
	}

	/// <summary>
	/// Matches NodeAllocate's 2^58-1 limit for 64-byte nodes.
	/// </summary>
	internal static ulong TreeMaxSize(std.eb* self)
	{
		return 288230376151711743UL;
	}

	/// <summary>
	/// Map ordering is decided by the native StringLess comparison of the two keys.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool StringLessCompare(std.et* self,
		CStringW* _Left,
		CStringW* _Right)
	{
		return Module1.StringLess(_Left, _Right);
	}

	internal static NativeAudio.Audio.Capture._Private.CCapture** CaptureArgsGetIndexed(
		NativeAudio.Audio.Capture._Private.CCapture** _Tid,
		std.hc* indices)
	{
		return _Tid;
	}

	internal static std.hc* IndicesConstructExact(std.hc* self,
		std._Exact_args_t tag)
	{
		return self;
	}

	internal static std.hk* CaptureBinderArgsConstruct(std.hk* self,
		NativeAudio.Audio.Capture._Private.CCapture** _Arg)
	{
		*((void**)self) = (*((void**)_Arg));
		return self;
	}

	internal static std.gy** ForwardCaptureTuple(std.gy** _Arg)
	{
		return _Arg;
	}

	internal static std.ep* AddressOfTreeData(std.ep* _Val)
	{
		return _Val;
	}

	internal static std.et* ComparatorFromPair(std.fa* self)
	{
		return (std.et*)self;
	}

	internal static ulong NodeAllocatorMaxSize(std.eq* allocator)
	{
		return 288230376151711743UL;
	}

	internal static std.eq* TreeAllocatorConst(std.eb* self)
	{
		return (std.eq*)self;
	}

	internal static std.eq* NodeAllocatorConst(std.fb* self)
	{
		return (std.eq*)self;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static std.hc* IndicesAssign(std.hc* self,
		std.hc* other)
	{
		return self;
	}

	/// <summary>
	/// The system reference is cast straight to CRender with no check. It must be the render object
	/// registered with this callback, and bro receives the data and sample count.
	/// </summary>
	internal static void RenderCallback(void* pSystemReference,
		byte* pData,
		uint uiSampleCount)
	{
		Module1.bro(((NativeAudio.Audio.Render._Private.CRender*)pSystemReference), pData, uiSampleCount);
	}

	/// <summary>
	/// brj runs first. The 376-byte block is freed only when bit 0 of flags is set.
	/// </summary>
	internal static void* RenderDeletingDestructor(NativeAudio.Audio.Render._Private.CRender* self,
		uint flags)
	{
		Module1.brj(self);
		if ((flags & 1) != unchecked((uint)((byte)(0))))
		{
			Module1.delete(((void*)self), 376UL);
		}
		return ((void*)self);
	}

	/// <summary>
	/// The render thread path follows the capture path above: brx binds, brw starts the thread, a
	/// 16-byte tuple is owned, released or deleted, and bsa destroys the binder.
	/// </summary>
	internal static std.ht* RenderBinderConstruct(std.ht* self,
		a.hu* _Func,
		NativeAudio.Audio.Render._Private.CRender** render)
	{
		Module1.brx(self, _Func, render);
		return self;
	}

	internal static std.thread* RenderThreadConstruct(std.thread* self,
		std.ht* _Fx)
	{
		Module1.brw(self, _Fx);
		return self;
	}

	internal static a.hu* ForwardRenderMethod(a.hu* _Arg)
	{
		return _Arg;
	}

	internal static NativeAudio.Audio.Render._Private.CRender** ForwardRenderPointer(NativeAudio.Audio.Render._Private.CRender** _Arg)
	{
		return _Arg;
	}

	internal static std.ht* ForwardRenderBinder(std.ht* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Hands the render tuple to the caller and nulls the slot so the destructor skips it.
	/// </summary>
	internal static std.hx* RenderTupleRelease(std.hv* self)
	{
		std.hx* retVal = (*((std.hx**)self));
		*((std.hx**)self) = (std.hx*)0;
		return retVal;
	}

	internal static std.hx* RenderTupleGet(std.hv* self)
	{
		return (*((std.hx**)self));
	}

	/// <summary>
	/// Deletes the 16-byte render tuple only if it is still owned.
	/// </summary>
	internal static void RenderTupleDestructor(std.hv* self)
	{
		ulong p = (ulong)(*((std.hx**)self));
		if (p != 0UL)
		{
			Module1.delete((void*)p, 16UL);
		}
	}

	/// <summary>
	/// Copies the render pointer value, not the render object.
	/// </summary>
	internal static std.hy* RenderArgsConstruct(std.hy* self,
		NativeAudio.Audio.Render._Private.CRender** _This_arg)
	{
		*((void**)self) = (*((void**)_This_arg));
		return self;
	}

	internal static std.hv* RenderTupleConstruct(std.hv* self,
		std.hx* _Ptr)
	{
		*((std.hx**)self) = _Ptr;
		return self;
	}

	internal static std.ht* RenderTupleBinder(std.hx* _Tuple)
	{
		return (std.ht*)_Tuple;
	}

	internal static std.ht* MoveRenderBinder(std.ht* _Arg)
	{
		return _Arg;
	}

	internal static void RenderBinderDestroy(std.ht* _Obj)
	{
		Module1.bsa(_Obj);
	}

	/// <summary>
	/// Stores the new render tuple pointer and returns the previous one.
	/// </summary>
	internal static std.hx* ExchangeRenderTuple(std.hx** _Val,
		void** _New_val)
	{
		std.hx* _Result = (*((std.hx**)_Val));
		*((std.hx**)_Val) = (std.hx*)(*((void**)_New_val));
		return _Result;
	}

	internal static std.ia* RenderTupleDeleter(std.hz* self)
	{
		return (std.ia*)self;
	}

	internal static void RenderTupleDelete(std.ia* self,
		std.hx* _Ptr)
	{
		Module1.delete(((void*)_Ptr), 16UL);
	}

	internal static a.hu* RenderBinderMethod(std.hw* self)
	{
		return (a.hu*)self;
	}

	internal static NativeAudio.Audio.Render._Private.CRender** RenderArgsPointer(std.hy* _Tuple)
	{
		return (NativeAudio.Audio.Render._Private.CRender**)_Tuple;
	}

	internal static NativeAudio.Audio.Render._Private.CRender** RenderArgsGet(
		NativeAudio.Audio.Render._Private.CRender** _Tid,
		std.hc* _Ut)
	{
		return _Tid;
	}

	internal static std.hy* RenderArgsConstructExact(std.hy* self,
		std._Exact_args_t tag,
		NativeAudio.Audio.Render._Private.CRender** _This_arg)
	{
		*((void**)self) = (*((void**)_This_arg));
		return self;
	}

	internal static std.hz* RenderTupleHolderConstruct(std.hz* self,
		std._Zero_then_variadic_args_t tag,
		std.hx** tuple)
	{
		*((std.hx**)self) = (*((std.hx**)tuple));
		return self;
	}

	internal static NativeAudio.Audio.Render._Private.CRender** RenderArgsGetIndexed(
		NativeAudio.Audio.Render._Private.CRender** _Tid,
		std.hc* indices)
	{
		return _Tid;
	}

	internal static std.ic* RenderBinderArgsConstruct(std.ic* self,
		NativeAudio.Audio.Render._Private.CRender** _Arg)
	{
		*((void**)self) = (*((void**)_Arg));
		return self;
	}

	internal static std.hx** ForwardRenderTuple(std.hx** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns GetTickCount64 unchanged; self is not used.
	/// </summary>
	internal static ulong GetTickCountMs(NativeAudio.CAudioLibItf* self)
	{
		return Module1.GetTickCount64();
	}

	/// <summary>
	/// Returns the environment target of the handle in the slot. A target of another type makes the
	/// cast throw.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static NativeAudio.IEnvironment EnvironmentHandleGet(ee* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((void**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		return ((NativeAudio.IEnvironment)(gcHandle.Target));
	}

	/// <summary>
	/// The argument order is source then destination, the reverse of memmove. iLen counts 16-bit
	/// samples, so 160 samples copy 320 bytes.
	/// </summary>
	internal static void CopySamples(short* pSrc,
		short* pDst,
		int iLen)
	{
		Module1.memmove(((void*)pDst), ((void*)pSrc), ((ulong)(iLen * 2)));
	}

	/// <summary>
	/// Maps IsEqualGUID's nonzero result to true.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool GuidEquals(_GUID* guidOne,
		_GUID* guidOther)
	{
		return (Module1.IsEqualGUID(guidOne, guidOther) != 0);
	}

	/// <summary>
	/// Scope lock: construction calls Environment.Lock and LockDestructor calls Environment.Unlock.
	/// Each construction must be matched by one destruction.
	/// </summary>
	internal static NativeAudio.Code.CynotorLock* LockConstruct(NativeAudio.Code.CynotorLock* self)
	{
		NativeAudio.Environment.Lock();
		return self;
	}

	internal static void LockDestructor(NativeAudio.Code.CynotorLock* self)
	{
		NativeAudio.Environment.Unlock();
	}

	/// <summary>
	/// Traces the function name with a null second argument and then indents. TraceEntryDestructor
	/// pops the indent, so entry and exit must pair up or later trace lines stay indented.
	/// </summary>
	internal static NativeAudio.Code.CynotorTraceFunctionEntry* TraceEntryConstruct(
		NativeAudio.Code.CynotorTraceFunctionEntry* self,
		char* szFunction)
	{
		NativeAudio.Environment.Trace(new string(szFunction), null);
		NativeAudio.Environment.PushIndent();
		return self;
	}

	internal static void TraceEntryDestructor(NativeAudio.Code.CynotorTraceFunctionEntry* self)
	{
		NativeAudio.Environment.PopIndent();
	}

	/// <summary>
	/// Placement form with a tag; returns _Where without allocating.
	/// </summary>
	internal static void* @new(ulong size,
		void* _Where,
		h.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Matching placement delete: it frees nothing, because nothing was allocated.
	/// </summary>
	internal static void delete(void* pointer,
		void* where,
		h.__clr_placement_new_t tag)
	{
	}

	/// <summary>
	/// Releases the exception reference through the native exception_ptr destroy.
	/// </summary>
	internal static void ExceptionPtrDestructor(std.exception_ptr* self)
	{
		Module1.__ExceptionPtrDestroy(((void*)self));
	}

	internal static void ContainerSwap(std._Container_base0* self,
		std._Container_base0* other)
	{
	}

	/// <summary>
	/// Copies the first pointer-sized field of _Right into self.
	/// </summary>
	internal static std._Iterator_base12* IteratorBaseAssign(std._Iterator_base12* self,
		std._Iterator_base12* _Right)
	{
		*((std.fv**)self) = (*((std.fv**)_Right));
		return self;
	}

	/// <summary>
	/// Narrow-string helpers mirror the wide ones but use 1-byte elements, so byte size equals
	/// element count.
	/// </summary>
	internal static void NarrowStringPairConstruct(std.jz* self)
	{
	}

	internal static void NarrowStringValueConstruct(std.kc* self)
	{
	}

	internal static std.kd* ForwardNarrowAllocator(std.kd* _Arg)
	{
		return _Arg;
	}

	internal static void NarrowStringBufferConstruct(std.kc._Bxty* self)
	{
	}

	internal static std.kd* NarrowAllocatorCopy(std.kd* self,
		std.kd* _Al)
	{
		return self;
	}

	internal static std.kd* NarrowStringAllocator(std.je* self)
	{
		return (std.kd*)self;
	}

	internal static std.kd* NarrowStringAllocatorConst(std.je* self)
	{
		return (std.kd*)self;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static std.fv* CharAllocatorAssign(std.fv* self,
		std.fv* other)
	{
		return self;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static std.kd* NarrowAllocatorAssign(std.kd* self,
		std.kd* other)
	{
		return self;
	}

	internal static std.kd* MoveNarrowAllocator(std.kd* _Arg)
	{
		return _Arg;
	}

	internal static sbyte* NarrowAllocateCapacity(std.kd* _Al,
		ulong* _Capacity)
	{
		*_Capacity = *_Capacity + 1;
		ulong _Bytes = *_Capacity;
		sbyte* _Result = Module1.NarrowAllocate(_Al, _Bytes);
		*_Capacity = *_Capacity - 1;
		return _Result;
	}

	internal static void ConstructNarrowPointer(sbyte** _Obj,
		sbyte** source)
	{
		*((sbyte**)_Obj) = (*((sbyte**)source));
	}

	internal static sbyte* ForwardNarrowChars(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static std.kc* ForwardNarrowValue(std.kc* _Val)
	{
		return _Val;
	}

	internal static void AssignNarrowPointer(sbyte** _Obj,
		sbyte** source)
	{
		*((sbyte**)_Obj) = (*((sbyte**)source));
	}

	internal static std.kd* NarrowAllocatorFromPair(std.jz* self)
	{
		return (std.kd*)self;
	}

	internal static std.kd* NarrowAllocatorFromPairConst(std.jz* self)
	{
		return (std.kd*)self;
	}

	internal static void NarrowStringBufferDestructor(std.kc._Bxty* self)
	{
	}

	internal static void NarrowStringValueDestructor(std.kc* self)
	{
	}

	internal static void NarrowStringSwapProxy(std.je* self,
		std.je* _Right)
	{
	}

	internal static ulong NarrowStringMaxSize(std.je* self)
	{
		return 9223372036854775807UL;
	}

	internal static void AssignNarrowChar(sbyte* _Left,
		sbyte* _Right)
	{
		*((sbyte*)_Left) = (*((sbyte*)_Right));
	}

	internal static sbyte* NarrowAllocateCount(std.kd* _Al,
		ulong* _Count)
	{
		return Module1.NarrowAllocate(_Al, (ulong)(*((std.em**)_Count)));
	}

	internal static sbyte** AddressOfNarrowPointer(sbyte** _Val)
	{
		return _Val;
	}

	internal static sbyte** ForwardNarrowPointer(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static sbyte** MoveNarrowPointer(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static void DestroyNarrowPointer(sbyte** _Obj)
	{
	}

	/// <summary>
	/// Byte count equals element count here, so the limit is the full 64-bit range.
	/// </summary>
	internal static ulong NarrowAllocatorMaxSize(std.kd* allocator)
	{
		return ulong.MaxValue;
	}

	internal static sbyte* NarrowAllocate(std.kd* self,
		ulong _Count)
	{
		void* _Result;
		if (_Count == 0UL)
		{
			_Result = (void*)0;
		}
		else if (_Count >= 4096UL)
		{
			_Result = ((void*)Module1.bkf(
				_Count));
		}
		else
		{
			_Result = Module1.@new(
				_Count);
		}
		return (sbyte*)_Result;
	}

	internal static ulong NarrowByteSize(ulong _Count)
	{
		return _Count;
	}

	/// <summary>
	/// Raised when cleanup itself fails after a load failure. Both the original and the cleanup
	/// exception are carried.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(System.Exception innerException,
		System.Exception nestedException)
	{
		throw new b.ModuleLoadExceptionHandlerException(
			"A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n",
			innerException,
			nestedException);
	}

	/// <summary>
	/// Wraps a load failure in b.ModuleLoadException using the current stage message.
	/// </summary>
	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new b.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage,
		System.Exception innerException)
	{
		throw new b.ModuleLoadException(errorMessage,
			innerException);
	}

	/// <summary>
	/// Adds the handler to the uninitializer's list; InitializeUninitializer registers DomainUnload
	/// this way.
	/// </summary>
	internal static void RegisterModuleUninitializer(System.EventHandler handler)
	{
		b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reason values 0 and 1 report managed code as not safe to run; any other value reports it
	/// safe.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint _Data = __scrt_native_dllmain_reason;
		switch (_Data)
		{
			case 0:
			case 1:
				return false;
			default:
				return true;
		}
	}

	/// <summary>
	/// Touches a boxed int through GC.KeepAlive and returns 0; the cookie is not used.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static int KeepModuleAlive(void* cookie)
	{
		System.GC.KeepAlive(((object)0x7FFFFFFF));
		return 0;
	}

	/// <summary>
	/// True when bxy() holds and awz is false, or when bxz() holds, axf is false and the native
	/// startup state is 0. DefaultDomainExit clears awz and axf, so this can report true again
	/// after an exit.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		return (((byte)((((byte)(bxy() ? 1 : 0) != unchecked((byte)(0))) && (!awz)) || ((((byte)(bxz() ? 1 : 0) != unchecked((byte)(0))) &&
			(!axf)) && ((int)(__scrt_current_native_startup_state) == 0))
			? 1 : 0) != unchecked((byte)(0))));
	}

	/// <summary>
	/// Reports the awx flag.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsModuleInitialized()
	{
		return awx;
	}

	/// <summary>
	/// The Reset helpers below each return one flag or progress field to zero or false.
	/// </summary>
	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetPerProcessProgress()
	{
		perProcessInitProgress = ((b.Progress)(0));
	}

	internal static void ResetNativeProgress()
	{
		nativeInitProgress = ((b.Progress)(0));
	}

	internal static void ResetPerDomainProgress()
	{
		perDomainInitProgress = ((b.Progress)(0));
	}

	internal static void ResetVtableProgress()
	{
		vtableInitProgress = ((b.Progress)(0));
	}

	/// <summary>
	/// The message is set before byc runs, so a failure there reports the default-domain stage.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static void InitializeDefaultDomain(b.LanguageSupport* self)
	{
		Module1.MessageHandleAssign(((mc*)self),
			"The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.byc();
	}

	/// <summary>
	/// The message is set first, then DomainUnload is registered for unload events.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void InitializeUninitializer(b.LanguageSupport* self)
	{
		Module1.MessageHandleAssign(((mc*)self),
			"The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterModuleUninitializer((new System.EventHandler(Module1.DomainUnload)));
	}

	[System.Security.SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks and clears awz. If axc is set, _cexit runs, the startup state
	/// returns to 0 and axc is cleared. axf is cleared last. The cookie is not used.
	/// </summary>
	[System.Security.SecurityCritical]
	internal static int DefaultDomainExit(void* cookie)
	{
		_exit_callback();
		awz = false;
		if (axc)
		{
			_cexit();
			__scrt_current_native_startup_state = ((__scrt_native_startup_state)(0));
			axc = false;
		}
		axf = false;
		return 0;
	}

	/// <summary>
	/// Acts only when initialized is nonzero and this call is the first to swap uninitialized from
	/// 0 to 1. A repeated or concurrent unload event therefore skips teardown.
	/// </summary>
	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
		System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	internal static void DomainUnload(object sender,
		System.EventArgs e)
	{
		if ((initialized != 0) && (System.Threading.Interlocked.Exchange(ref uninitialized,
			1) == 0))
		{
			// The counter is shared with LanguageSupportInitialize. The call that brings it to 0
			// also runs byt after the app exit callbacks.
			bool isTerminating = (System.Threading.Interlocked.Decrement(ref axa) == 0);
			Module1.RunAppExitCallbacks();
			if (((byte)(isTerminating ? 1 : 0) != unchecked((byte)(0))))
			{
				Module1.byt();
			}
		}
	}

	/// <summary>
	/// Same decrement and teardown as DomainUnload but without the run-once guard. A failure here
	/// is rethrown as a nested load exception that carries the original error.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
		System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	internal static void Cleanup(b.LanguageSupport* self,
		System.Exception innerException)
	{
		try
		{
			bool isTerminating = ((System.Threading.Interlocked.Decrement(ref axa) == 0));
			RunAppExitCallbacks();
			if (((byte)(isTerminating ? 1 : 0) != unchecked((byte)(0))))
			{
				Module1.byt();
			}
		}
		catch (System.Exception __exception_object)
		{
			Module1.ThrowNestedModuleLoadException(innerException, __exception_object);
		}
	}

	/// <summary>
	/// Allocates the message handle that LanguageSupportInitialize and the init stages write to;
	/// LanguageSupportDestructor frees it.
	/// </summary>
	[System.Security.SecurityCritical]
	internal static b.LanguageSupport* LanguageSupportConstruct(b.LanguageSupport* self)
	{
		Module1.MessageHandleConstruct(((mc*)self));
		return self;
	}

	[System.Security.SecurityCritical]
	internal static void LanguageSupportDestructor(b.LanguageSupport* self)
	{
		Module1.MessageHandleFree(((mc*)self));
	}

	/// <summary>
	/// Sets the generic failure message, takes a counter reference and runs byq. On failure it
	/// cleans up if needed and rethrows with whatever stage message was current.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
		System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	internal static void LanguageSupportInitialize(b.LanguageSupport* self)
	{
		bool acquiredLangSupLock = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			Module1.MessageHandleAssign(((mc*)self),
				"The C++ module failed to load.\n");
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			// The increment and the flag sit together in a finally block, so a thread abort cannot
			// fall between them and leave the counter raised without the flag.
			try
			{
			}
			finally
			{
				System.Threading.Interlocked.Increment(ref axa);
				acquiredLangSupLock = true;
			}
			Module1.byq(self);
		}
		catch (System.Exception __exception_object)
		{
			// Cleanup decrements the counter, so it runs only if the increment above happened.
			if (acquiredLangSupLock)
			{
				Module1.Cleanup(self,
					__exception_object);
			}
			// The message read here is the last one assigned, which names the stage that failed.
			Module1.ThrowModuleLoadException(Module1.MessageHandleGet(((mc*)self)),
				__exception_object);
		}
	}

	/// <summary>
	/// Returns the stage message held by the handle in the slot.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal static string MessageHandleGet(mc* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((mc**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		return ((string)(gcHandle.Target));
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static mc* MessageHandleAssign(mc* self,
		string message)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((mc**)self))));
		System.Runtime.InteropServices.GCHandle gcHandle = (System.Runtime.InteropServices.GCHandle)(intPtr);
		gcHandle.Target = message;
		return self;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void MessageHandleFree(mc* self)
	{
		System.IntPtr intPtr = (new System.IntPtr((void*)(*((mc**)self))));
		System.Runtime.InteropServices.GCHandle wrapper = (System.Runtime.InteropServices.GCHandle)(intPtr);
		wrapper.Free();
		*((mc**)self) = null;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static mc* MessageHandleConstruct(mc* self)
	{
		System.IntPtr gcAddress = ((System.IntPtr)(System.Runtime.InteropServices.GCHandle.Alloc(((object)null))));
		*((void**)self) = (gcAddress.ToPointer());
		return self;
	}

	/// <summary>
	/// Widens the int count to ulong and forwards to the ulong overload.
	/// </summary>
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState,
		System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	internal static void __ehvec_dtor(void* ptr,
		ulong size,
		int count,
		delegate*<void*, void> destructor)
	{
		Module1.__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	/// <summary>
	/// Returns the lock GCHandle boxed as a ValueType, or null while lockHandle is null.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static System.ValueType GetLockHandle()
	{
		if (Module1.lockHandle != null)
		{
			System.IntPtr intPtr = (new System.IntPtr(Module1.lockHandle));
			return ((System.ValueType)(System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr)));
		}
		return ((System.ValueType)null);
	}

	/// <summary>
	/// lockHandle is cleared first, and the new object is then handed to bzg.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void SetLockHandle(object value)
	{
		Module1.lockHandle = (void*)0;
		Module1.bzg(value);
	}

	/// <summary>
	/// The lock counts as initialized whenever bzh returns a non-null object.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return ((byte)((Module1.bzh() == (object)null) ? 0 : 1) != unchecked((byte)(0)));
	}

	/// <summary>
	/// The lock object is created lazily on the first reference, and the count is reset to 0 before
	/// the increment. Example: the first call creates the lock and leaves the count at 1.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void AddLockReference()
	{
		if (!Module1.IsLockInitialized())
		{
			Module1.SetLockHandle(new object());
			Module1.lockRefCount = 0;
		}
		Module1.lockRefCount = Module1.lockRefCount + 1;
	}

	/// <summary>
	/// The reference that brings the count to 0 calls bzi.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void RemoveLockReference()
	{
		Module1.lockRefCount = Module1.lockRefCount + -1;
		if (Module1.lockRefCount == 0)
		{
			Module1.bzi();
		}
	}

	/// <summary>
	/// EnterLock and ExitLock use Monitor on the object bzh returns. They must pair up on the same
	/// thread.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void EnterLock()
	{
		System.Threading.Monitor.Enter(Module1.bzh());
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ExitLock()
	{
		System.Threading.Monitor.Exit(Module1.bzh());
	}

	/// <summary>
	/// Enters only if the lock exists and returns whether it did. TryExitLock below follows the
	/// same rule for leaving.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool acquiredLock = false;
		if (Module1.IsLockInitialized())
		{
			Module1.EnterLock();
			acquiredLock = true;
		}
		return acquiredLock;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool acquiredLock = false;
		if (Module1.IsLockInitialized())
		{
			Module1.ExitLock();
			acquiredLock = true;
		}
		return acquiredLock;
	}

	/// <summary>
	/// Adds a reference and reports whether the lock now exists.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		Module1.AddLockReference();
		return Module1.IsLockInitialized();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ReleaseLock()
	{
		Module1.RemoveLockReference();
	}

	/// <summary>
	/// On lock success it allocates 256 unmanaged bytes, stores the encoded pointer as both begin
	/// and end so the list starts empty, sets capacity 32 and returns 1. Otherwise it returns 0.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		bool lockResult = true;
		int retval = 0;
		if (Module1.InitializeLock() == lockResult)
		{
			var addr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			Module1.azj = ((delegate*<void>*)Module1.EncodePointer(addr.ToPointer()));
			Module1.azn = Module1.azj;
			Module1.azk = 32UL;
			retval = 1;
		}
		return retval;
	}

	/// <summary>
	/// Sets up the app-domain list the same way as _initatexit_m, but returns 1 whether or not the
	/// lock came up.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static int _initatexit_app_domain()
	{
		bool lockResult = true;
		if (Module1.InitializeLock() == lockResult)
		{
			var addr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			Module1.__onexitbegin_app_domain = ((delegate*<void>*)Module1.EncodePointer(addr.ToPointer()));
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32UL;
		}
		return 1;
	}

	/// <summary>
	/// Uses the module that contains b.ThisModule, that is, this module.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	internal static System.ModuleHandle GetThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is treated as a metadata token, truncated to int and resolved in this
	/// module. The result is the method's native function pointer.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		var ptr = new System.IntPtr((void*)methodToken);
		var methodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)ptr);
		var funcPtr = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)funcPtr.ToPointer();
	}
}
