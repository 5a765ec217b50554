/*
 * Declares the COM interfaces through which Office's ribbon and the add-in talk to each other.
 * Office calls GetCustomUI on an object that implements IRibbonExtensibility to get the ribbon
 * XML. It passes an IRibbonControl to each button callback and an IRibbonUI to the load callback.
 * The interfaces are imported rather than implemented here, so their GUIDs and dispatch IDs have
 * to match what Office uses.
 */
namespace Microsoft.Office.Core {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    #pragma warning disable 1591

    /// <summary>
    /// The GUID is Office's own; changing it breaks casts of the controls Office passes in.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.GuidAttribute("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl
    {
        /// <summary>
        /// Id is the id attribute the ribbon XML gave the control. ContactMenu compares it against
        /// fixed strings to tell its buttons apart.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        string Id { 
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get; }
    }
    
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.GuidAttribute("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// Office passes the ribbon's identifier and reads back the whole ribbon XML as one BSTR
        /// string.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetCustomUI([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RibbonID);
    }

    /// <summary>
    /// Office hands this to the onLoad callback named in the ribbon XML.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.GuidAttribute("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {
    }

    #pragma warning restore 1591
}
