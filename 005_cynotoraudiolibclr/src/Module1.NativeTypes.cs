// Native types named by Module1.cs that the decompiler did not emit: the C++ classes of the
// statically linked native half (C++ standard library, CRT, ATL, OpenSSL, opus, iLBC, COM and the
// own audio library) and the C++/CLI runtime support types. The classes are opaque: Module1
// passes them on without looking inside, so each is declared like the other [NativeCppClass]
// structs, with the native size where Module1 shows it (the deleting destructors) and 8 bytes
// otherwise. Declarations only; nothing here runs on .NET.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native half's own C++ namespaces under Cynotor (the audio library, its codec ids and the
// library base) are declared as internal classes rather than namespaces, so that they do not hide
// the library's Cynotor.* names from other assemblies (there, in namespace Cynotor.X, Codecs stays
// Cynotor.Ng.Codecs.Codecs).
namespace Cynotor
{
    internal static class AudioLib
    {
        internal static class Configuration
        {
            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct IConfiguration
            {
                long data;
            } // IConfiguration
        } // Configuration

        internal static class EchoCanceller
        {
            internal static class _Private
            {
                /// <summary>
                /// Opaque native object; managed code never looks inside it.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=8)]
                internal struct CEchoCanceller
                {
                    long data;
                } // CEchoCanceller
            } // _Private
        } // EchoCanceller

        internal static class Playout
        {
            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct IFrameDecoder
            {
                long data;
            } // IFrameDecoder

            internal static class _Private
            {
                /// <summary>
                /// Opaque 120-byte native object; managed code only reserves its size.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=120)]
                internal struct CPlayoutInstance
                {
                    long data;
                } // CPlayoutInstance

                /// <summary>
                /// Opaque native object; managed code never looks inside it.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=8)]
                internal struct TStatistics
                {
                    long data;
                } // TStatistics
            } // _Private
        } // Playout

        internal static class RTCP
        {
            /// <summary>
            /// Opaque 200-byte native object; managed code only reserves its size.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=200)]
            internal struct CRtcp
            {
                long data;
            } // CRtcp

            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct CRtcpCompound
            {
                long data;
            } // CRtcpCompound

            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct CRtcpPacket
            {
                long data;

                /// <summary>
                /// Opaque native object; managed code never looks inside it.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=8)]
                internal struct TExtendedReportBlock
                {
                    long data;
                } // TExtendedReportBlock

                /// <summary>
                /// Opaque native object; managed code never looks inside it.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=8)]
                internal struct TExtendedReportVoIPMetricsBlock
                {
                    long data;
                } // TExtendedReportVoIPMetricsBlock

                /// <summary>
                /// Opaque native object; managed code never looks inside it.
                /// </summary>
                [NativeCppClass]
                [StructLayout(LayoutKind.Sequential, Size=8)]
                internal struct TReportBlock
                {
                    long data;
                } // TReportBlock
            } // CRtcpPacket

            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct IRtcp
            {
                long data;
            } // IRtcp

            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct IRtcpXR
            {
                long data;
            } // IRtcpXR
        } // RTCP

        internal static class RTP
        {
            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct Header
            {
                long data;
            } // Header
        } // RTP

        internal static class SRTP
        {
            /// <summary>
            /// Opaque 336-byte native object; managed code only reserves its size.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=336)]
            internal struct CSrtp
            {
                long data;
            } // CSrtp

            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct ISrtp
            {
                long data;
            } // ISrtp

            /// <summary>
            /// The native SRTP library's authentication choice; its members are in the native headers, not
            /// in the source.
            /// </summary>
            internal enum EAuthentication
            {
            } // EAuthentication

            /// <summary>
            /// The native SRTP library's cipher choice; its members are in the native headers, not in the
            /// source.
            /// </summary>
            internal enum ECipher
            {
            } // ECipher

            /// <summary>
            /// Which kind of stream a native SRTP context protects; its members are in the native headers,
            /// not in the source.
            /// </summary>
            internal enum ESrtpType
            {
            } // ESrtpType
        } // SRTP

        internal static class Time
        {
            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct ITime
            {
                long data;
            } // ITime
        } // Time

        internal static class Trace
        {
            /// <summary>
            /// Opaque native object; managed code never looks inside it.
            /// </summary>
            [NativeCppClass]
            [StructLayout(LayoutKind.Sequential, Size=8)]
            internal struct ITrace
            {
                long data;
            } // ITrace
        } // Trace
    } // AudioLib

    internal static class Codecs
    {
        /// <summary>
        /// The native codec library's codec id (not 004's Cynotor.Ng.Codecs.ECodec); its members are in
        /// the native headers, not in the source.
        /// </summary>
        internal enum ECodec
        {
        } // ECodec
    } // Codecs

    internal static class Common
    {
        /// <summary>
        /// Opaque native object; managed code never looks inside it.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size=8)]
        internal struct CCynotorLibrary
        {
            long data;
        } // CCynotorLibrary
    } // Common
} // Cynotor

namespace std
{
    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Container_base0
    {
        long data;
    } // _Container_base0

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Exact_args_t
    {
        long data;
    } // _Exact_args_t

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Fake_allocator
    {
        long data;
    } // _Fake_allocator

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Fake_proxy_ptr_impl
    {
        long data;
    } // _Fake_proxy_ptr_impl

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Iterator_base0
    {
        long data;
    } // _Iterator_base0

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Iterator_base12
    {
        long data;
    } // _Iterator_base12

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct _Zero_then_variadic_args_t
    {
        long data;
    } // _Zero_then_variadic_args_t

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct dv
    {
        long data;
    } // dv

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct dw
    {
        long data;
    } // dw

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct dx
    {
        long data;
    } // dx

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct dy
    {
        long data;
    } // dy

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct dz
    {
        long data;
    } // dz

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ea
    {
        long data;
    } // ea

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eb
    {
        long data;
    } // eb

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ec
    {
        long data;
    } // ec

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ed
    {
        long data;
    } // ed

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eg
    {
        long data;
    } // eg

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eh
    {
        long data;
    } // eh

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ei
    {
        long data;
    } // ei

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ej
    {
        long data;
    } // ej

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ek
    {
        long data;
    } // ek

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct el
    {
        long data;
    } // el

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct em
    {
        long data;
    } // em

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct en
    {
        long data;
    } // en

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eo
    {
        long data;
    } // eo

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ep
    {
        long data;
    } // ep

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eq
    {
        long data;
    } // eq

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct er
    {
        long data;
    } // er

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct es
    {
        long data;
    } // es

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct et
    {
        long data;
    } // et

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct eu
    {
        long data;
    } // eu

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ev
    {
        long data;
    } // ev

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ew
    {
        long data;
    } // ew

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ex
    {
        long data;
    } // ex

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct exception_ptr
    {
        long data;
    } // exception_ptr

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ey
    {
        long data;
    } // ey

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ez
    {
        long data;
    } // ez

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fa
    {
        long data;
    } // fa

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fb
    {
        long data;
    } // fb

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fd
    {
        long data;
    } // fd

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ff
    {
        long data;
    } // ff

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fv
    {
        long data;
    } // fv

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fx
    {
        long data;
    } // fx

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct fy
    {
        long data;

        /// <summary>
        /// Opaque native object; managed code never looks inside it.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size=8)]
        internal struct _Bxty
        {
            long data;
        } // _Bxty
    } // fy

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gp
    {
        long data;
    } // gp

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gq
    {
        long data;
    } // gq

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gr
    {
        long data;
    } // gr

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gt
    {
        long data;
    } // gt

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gu
    {
        long data;
    } // gu

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gw
    {
        long data;
    } // gw

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gx
    {
        long data;
    } // gx

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gy
    {
        long data;
    } // gy

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gz
    {
        long data;
    } // gz

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hc
    {
        long data;
    } // hc

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hd
    {
        long data;
    } // hd

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hf
    {
        long data;
    } // hf

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hg
    {
        long data;
    } // hg

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hh
    {
        long data;
    } // hh

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hk
    {
        long data;
    } // hk

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ht
    {
        long data;
    } // ht

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hv
    {
        long data;
    } // hv

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hw
    {
        long data;
    } // hw

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hx
    {
        long data;
    } // hx

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hy
    {
        long data;
    } // hy

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hz
    {
        long data;
    } // hz

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ia
    {
        long data;
    } // ia

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct ic
    {
        long data;
    } // ic

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct je
    {
        long data;
    } // je

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct jz
    {
        long data;
    } // jz

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct kc
    {
        long data;

        /// <summary>
        /// Opaque native object; managed code never looks inside it.
        /// </summary>
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size=8)]
        internal struct _Bxty
        {
            long data;
        } // _Bxty
    } // kc

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct kd
    {
        long data;
    } // kd

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct thread
    {
        long data;
    } // thread
} // std

namespace NativeAudio
{
    /// <summary>
    /// Opaque 504-byte native object; managed code only reserves its size.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=504)]
    internal struct MediaAdapter
    {
        long data;
    } // MediaAdapter
} // NativeAudio

namespace NativeAudio.Audio.Capture._Private
{
    /// <summary>
    /// Opaque 384-byte native object; managed code only reserves its size.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=384)]
    internal struct CCapture
    {
        long data;
    } // CCapture
} // NativeAudio.Audio.Capture._Private

namespace NativeAudio.Audio.Render._Private
{
    /// <summary>
    /// Opaque 376-byte native object; managed code only reserves its size.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=376)]
    internal struct CRender
    {
        long data;
    } // CRender
} // NativeAudio.Audio.Render._Private

namespace NativeAudio.Code
{
    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct CynotorLock
    {
        long data;
    } // CynotorLock

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct CynotorTraceFunctionEntry
    {
        long data;
    } // CynotorTraceFunctionEntry
} // NativeAudio.Code

namespace a
{
    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct gs
    {
        long data;
    } // gs

    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct hu
    {
        long data;
    } // hu
} // a

namespace b
{
    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct LanguageSupport
    {
        long data;
    } // LanguageSupport

    /// <summary>
    /// C++/CLI module start-up stage (vcruntime's Progress); Module1 resets the stages to 0.
    /// </summary>
    internal enum Progress
    {
        NotStarted = 0,
        Started = 1,
        Finished = 2,
    } // Progress

    /// <summary>
    /// Thrown when the C++ module fails to load or initialize.
    /// </summary>
    internal class ModuleLoadException : System.Exception
    {
        public ModuleLoadException(string message) : base(message) { }

        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) { }
    } // ModuleLoadException

    /// <summary>
    /// Thrown when cleanup fails after a load failure; keeps both exceptions.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public System.Exception NestedException { get; }
    } // ModuleLoadExceptionHandlerException

    /// <summary>
    /// The runtime's list of handlers run when the module unloads.
    /// </summary>
    internal class ModuleUninitializer
    {
        internal static ModuleUninitializer _ModuleUninitializer;

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        internal extern void AddHandler(System.EventHandler handler);
    } // ModuleUninitializer

    /// <summary>
    /// Marker type whose module is this module (GetThisModuleHandle).
    /// </summary>
    internal class ThisModule
    {
    } // ThisModule
} // b

namespace h
{
    /// <summary>
    /// Opaque native object; managed code never looks inside it.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct __clr_placement_new_t
    {
        long data;
    } // __clr_placement_new_t
} // h

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct AudioLowPassFilter
{
    long data;
} // AudioLowPassFilter

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct CStringW
{
    long data;
} // CStringW

/// <summary>
/// Opaque gcroot of the host IEnvironment (a GCHandle).
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct ee
{
    long data;
} // ee

/// <summary>
/// Opaque gcroot of a NativeAudio.Media (a GCHandle).
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct ef
{
    long data;
} // ef

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct engine_st
{
    long data;
} // engine_st

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct evp_cipher_ctx_st
{
    long data;
} // evp_cipher_ctx_st

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct evp_cipher_st
{
    long data;
} // evp_cipher_st

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct evp_mac_ctx_st
{
    long data;
} // evp_mac_ctx_st

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct evp_mac_st
{
    long data;
} // evp_mac_st

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct iLBC_decinst_t_
{
    long data;
} // iLBC_decinst_t_

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct iLBC_encinst_t_
{
    long data;
} // iLBC_encinst_t_

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct IUnknown
{
    long data;
} // IUnknown

/// <summary>
/// Opaque gcroot of a String (a GCHandle).
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct mc
{
    long data;
} // mc

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct OpusDecoder
{
    long data;
} // OpusDecoder

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct OpusEncoder
{
    long data;
} // OpusEncoder

/// <summary>
/// Opaque native object; managed code never looks inside it.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size=8)]
internal struct ossl_lib_ctx_st
{
    long data;
} // ossl_lib_ctx_st

/// <summary>
/// Result of the CRT thread functions (xthreads.h).
/// </summary>
internal enum _Thrd_result
{
    _Success = 0,
    _Nomem = 1,
    _Timedout = 2,
    _Busy = 3,
    _Error = 4,
} // _Thrd_result

/// <summary>
/// CRT native start-up state of the module; 0 means native start-up has not run.
/// </summary>
internal enum __scrt_native_startup_state
{
    uninitialized = 0,
    initializing = 1,
    initialized = 2,
} // __scrt_native_startup_state
