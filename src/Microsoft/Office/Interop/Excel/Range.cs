/*
 * Declares the few members of Excel's Range COM interface that this program uses. It is an
 * embedded interop type, matched to Excel's own interface by its GUID. Each member is reached
 * through IDispatch by its DispId, so only the DispIds must match Excel's, not the member order.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// InterfaceIsIDispatch makes every call late-bound through IDispatch::Invoke, using the DispId
    /// on each member.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("00020846-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        /// <summary>
        /// Rows returns another Range, so its Count gives the number of rows rather than the number
        /// of cells.
        /// </summary>
        [DispId(0x102)]
        Range Rows { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x102)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Excel's default member uses 1-based indexes, so this[1, 1] is the top-left cell of the
        /// range. Both arguments are passed as VARIANTs and can be left out.
        /// </summary>
        [DispId(0), IndexerName("_Default")]
        dynamic this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [param: In, Optional, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x76)]
        int Count { [DispId(0x76), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The cell's value: a double for a number, a string for text, null when empty.
        /// </summary>
        [DispId(6)]
        dynamic Value { [DispId(6)] [return: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// Cells is usually read first and then indexed through the default indexer above.
        /// </summary>
        [DispId(0xee)]
        Range Cells { [DispId(0xee)] [return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
    }
}
