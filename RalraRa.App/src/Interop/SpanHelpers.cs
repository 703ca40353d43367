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
        /// The caller must keep length elements of T within the storage of source.
        /// </summary>
        internal static ReadOnlySpan<T> AsSpan<S, T>(in S source, int length) where S:unmanaged where T:unmanaged => MemoryMarshal.CreateReadOnlySpan(in Unsafe.As<S,T>(ref Unsafe.AsRef(in source)),length);

        /// <summary>
        /// The index is not checked, so index must stay within the storage behind source.
        /// </summary>
        internal static ref T ElementAt<S,T>(ref S source,int index) => ref Unsafe.Add<T>(ref Unsafe.As<S,T>(ref source),index);
    }
}
