/*
 * Declares only a few of the members of Office's CommandBar interface.
 */
using System;
using System.Runtime.InteropServices;
using Accessibility;

namespace Microsoft.Office.Core
{
    [Guid("000C0304-0000-0000-C000-000000000046")]
    public interface CommandBar : _IMsoOleAccDispObj, IAccessible
    {
        [System.Runtime.CompilerServices.IndexerName("accDescription")]
        string this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object varChild] { [DispId(-5005)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1610874894)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1610874894)] set; }
        string NameLocal { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1610874896)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1610874896)] set; }
        dynamic Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(1610874898)] get; }
        int Id { [DispId(1610874916)] get; }
        int Height { get; set; }
    }
}
