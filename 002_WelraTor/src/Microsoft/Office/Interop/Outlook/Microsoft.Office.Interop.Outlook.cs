/*
 * Declares parts of Outlook's COM object model as imported dual interfaces. ContactMenu goes from
 * Application.ActiveExplorer to Explorer.Selection, takes the selection's first item and casts it
 * to ContactItem to read phone numbers. NameSpace, MAPIFolder, Folders, Items and the two enums
 * describe the route from the session to the default contacts folder and to new contact items.
 * Members marked InternalCall have no managed body: the runtime forwards each call to the Outlook
 * object, marshalling strings as BSTR and objects as interface or IDispatch pointers, as the
 * attributes say.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.Outlook {
#pragma warning disable 1591

    /// <summary>
    /// An Outlook folder. Folders gives its subfolders, Items its contents and FolderPath its
    /// location string; ShowAsOutlookAB is the only writable flag here.
    /// </summary>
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

    /// <summary>
    /// The items highlighted in an explorer window. It can be enumerated through IEnumerable or
    /// read through the default-member indexer below.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063087-0000-0000-C000-000000000046")]
    public interface Selection : IEnumerable {
        /// <summary>
        /// Outlook collections count from 1, so Selection[1] is the first selected item. An index
        /// past the count fails inside the COM call, and ContactMenu's callbacks catch that
        /// failure.
        /// </summary>
        [DispId(0)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] 
        object Index] {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(0)]
        get; }
    }

    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application {
        /// <summary>
        /// The new item comes back as a bare IDispatch object. With OlItemType.olContactItem, the
        /// caller casts the result to ContactItem.
        /// </summary>
        [DispId(266)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
        [DispId(272)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NameSpace GetNamespace([In, MarshalAs(UnmanagedType.BStr)] string Type);
        /// <summary>
        /// Returns the explorer window that has focus. When none is open the result is null, and
        /// ContactMenu's chained Selection call then throws into its catch.
        /// </summary>
        [DispId(273)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Explorer ActiveExplorer();
    }

    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace {
        /// <summary>
        /// With OlDefaultFolders.olFolderContacts, this returns the user's default contacts folder.
        /// </summary>
        [DispId(8459)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
    }

    /// <summary>
    /// Enumerates the subfolders as MAPIFolder objects.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders : IEnumerable {
    }

    /// <summary>
    /// The contents of a folder. Enumeration yields each item as a plain object, which the caller
    /// tests or casts to a concrete type such as ContactItem.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items : IEnumerable {
        /// <summary>
        /// Takes a filter such as [MobileTelephoneNumber]='123' or [HomeTelephoneNumber]='123' and
        /// returns the first matching item, or null.
        /// </summary>
        [DispId(98)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Find([In, MarshalAs(UnmanagedType.BStr)] string Filter);
        /// <summary>
        /// Creates an item in this folder and returns it as IDispatch. Type is optional; when it is
        /// left out, the folder's default item type is used.
        /// </summary>
        [DispId(95)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
    }

    /// <summary>
    /// A contact entry. ContactMenu maps each ribbon control Id to one of the telephone properties
    /// below. A number that is not set reads back as an empty string, which the visibility callback
    /// treats as no button.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063021-0000-0000-C000-000000000046")]
    public interface ContactItem {
        /// <summary>
        /// Free-text notes of the contact.
        /// </summary>
        [DispId(37120)]
        string Body { [DispId(37120)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(37120)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14894)]
        string AssistantTelephoneNumber { [DispId(14894)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14894)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14875)]
        string Business2TelephoneNumber { [DispId(14875)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14875)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14856)]
        string BusinessTelephoneNumber { [DispId(14856)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14856)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14850)]
        string CallbackTelephoneNumber { [DispId(14850)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14850)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14878)]
        string CarTelephoneNumber { [DispId(14878)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14878)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14935)]
        string CompanyMainTelephoneNumber { [DispId(14935)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14935)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        /// <summary>
        /// Not a telephone field, yet ContactMenu offers it for dialling under the CallGovernmentID
        /// control, as it does OrganizationalIDNumber under CallOrganizational.
        /// </summary>
        [DispId(14855)]
        string GovernmentIDNumber { [DispId(14855)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14855)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14895)]
        string Home2TelephoneNumber { [DispId(14895)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14895)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14885)]
        string HomeFaxNumber { [DispId(14885)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14885)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14857)]
        string HomeTelephoneNumber { [DispId(14857)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14857)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14893)]
        string ISDNNumber { [DispId(14893)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14893)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14876)]
        string MobileTelephoneNumber { [DispId(14876)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14876)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14864)]
        string OrganizationalIDNumber { [DispId(14864)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14864)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14883)]
        string OtherFaxNumber { [DispId(14883)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14883)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14879)]
        string OtherTelephoneNumber { [DispId(14879)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14879)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14881)]
        string PagerNumber { [DispId(14881)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14881)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14874)]
        string PrimaryTelephoneNumber { [DispId(14874)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14874)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14877)]
        string RadioTelephoneNumber { [DispId(14877)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14877)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14892)]
        string TelexNumber { [DispId(14892)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14892)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(14923)]
        string TTYTDDTelephoneNumber { [DispId(14923)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(14923)][MethodImpl(MethodImplOptions.InternalCall)] set; }
        /// <summary>
        /// Opens the contact in its own window. Passing Modal as true blocks until that window
        /// closes; leaving it out opens the window non-modally.
        /// </summary>
        [DispId(275)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);
        /// <summary>
        /// Writes property changes made on the item to the store; until then they exist only on the
        /// in-memory item.
        /// </summary>
        [DispId(61512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }

    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer {
        /// <summary>
        /// Read again on each ribbon callback, so it reflects whatever the user has selected at
        /// that moment.
        /// </summary>
        [DispId(8449)]
        Selection Selection { [DispId(8449)][MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A window showing one item. It has no members here and serves as the key type for the
    /// form-region indexer in Globals.
    /// </summary>
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("00063005-0000-0000-C000-000000000046")]
    public interface Inspector {
    }

    /// <summary>
    /// Only the contacts member is declared. Its value goes over COM to GetDefaultFolder, so it
    /// must stay equal to Outlook's own constant.
    /// </summary>
    public enum OlDefaultFolders {
        olFolderContacts = 10
    }

    /// <summary>
    /// Only the contact type is declared. CreateItem receives this value over COM, so it must equal
    /// Outlook's constant.
    /// </summary>
    public enum OlItemType {
        olContactItem = 2
    }

#pragma warning restore 1591
}
