/*
 * Declares local COM interop definitions for Outlook user properties: two interfaces for a single
 * property and for the collection, and the property-type enum. The TypeIdentifier attributes let
 * the runtime match these declarations by GUID and name with the matching Outlook types. Calls go
 * through the stated DispId values. The collection is enumerable and indexable and can add or find
 * properties by name, and each property exposes a read-only Name, a read-write Value and Delete.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// DefaultMember("Value") together with DispId 0 makes Value the default member of the
    /// interface.
    /// </summary>
    [ComImport()]
    [DefaultMember("Value")]
    [GuidAttribute("00063042-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface UserProperty
    {
        [DispId(112)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(112)] get; }
        [DispId(0)]
        object Value { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] [DispId(0)] get; [param: In] [param: MarshalAs(UnmanagedType.Struct)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] set; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(108)]
        void Delete();
    } 
    
    [ComImport()]
    [GuidAttribute("0006303D-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface UserProperties : System.Collections.IEnumerable
    {
        [DispId(80)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(80)] get; }
        /// <summary>
        /// The index is marshalled as a VARIANT (UnmanagedType.Struct), so the caller decides what
        /// type of value to pass as the index.
        /// </summary>
        [DispId(0)]
        UserProperty this[[In] [MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] [DispId(0)] get; }
        /// <summary>
        /// The last two parameters are marked Optional and marshalled as VARIANTs, so callers can
        /// leave them out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(102)]
        UserProperty Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [Optional, In, MarshalAs(UnmanagedType.Struct)] object AddToFolderFields, [Optional, In, MarshalAs(UnmanagedType.Struct)] object DisplayFormat);
        /// <summary>
        /// Looks up a property by name, and the Custom argument is optional.
        /// </summary>
        [DispId(103)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        UserProperty Find([In, MarshalAs(UnmanagedType.BStr)] string Name, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Custom);
    }

    /// <summary>
    /// The values are not contiguous. They are passed as the Type argument of Add, so each must
    /// keep the exact number shown here.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlUserPropertyType")]
    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20,
        olEnumeration = 21,
        olSmartFrom = 22,
    }
}
