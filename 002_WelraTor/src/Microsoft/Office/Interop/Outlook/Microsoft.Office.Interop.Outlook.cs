using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Outlook {
#pragma warning disable 1591

    /// <summary>
    /// The GUID and each DispId must equal Outlook's values. A changed number reaches a different
    /// member or fails at run time.
    /// </summary>
    [TypeIdentifier()]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder {
        [DispId(8451)]
        Folders Folders { [DispId(8451)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(12544)]
        Items Items { [DispId(12544)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(64111)]
        bool ShowAsOutlookAB { [DispId(64111)][MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(64111)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(64120)]
        string FolderPath { [DispId(64120)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [TypeIdentifier()]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063087-0000-0000-C000-000000000046")]
    public interface Selection : IEnumerable {
        /// <summary>
        /// This is the default member, DispId 0. Outlook numbers selected items from 1, so [1] is
        /// the first item, and indexing an empty selection throws.
        /// </summary>
        [DispId(0)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] 
        object Index] {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0)]
        get; }
    }

#pragma warning restore 1591
}
