using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace RalraRa.App.Interop { 
    /// <summary>
    /// Reinterprets memory as another unmanaged type with no bounds or size checks.
    /// </summary>
    internal static class SpanHelpers {
        /// <summary>
        /// The caller must keep n elements of T within the storage of b.
        /// </summary>
        internal static ReadOnlySpan<T> AsSpan<S, T>(in S b, int n) where S:unmanaged where T:unmanaged => MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<S,T>(ref Unsafe.AsRef(in b)),n);

        /// <summary>
        /// The index is not checked, so n must stay within the storage behind s.
        /// </summary>
        internal static ref T ElementAt<S,T>(ref S s,int n) => ref Unsafe.Add<T>(ref Unsafe.As<S,T>(ref s),n);
    }
}
