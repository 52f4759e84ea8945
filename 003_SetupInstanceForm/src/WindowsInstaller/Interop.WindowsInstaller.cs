/*
 * Declares the Windows Installer automation Database interface for late-bound IDispatch calls.
 * Members are dispatched by their DispId values, not by declaration order. Callers can open a SQL
 * view, commit changes, export a table to a folder and file, and read summary information.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WindowsInstaller
{
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000C109D-0000-0000-C000-000000000046")]
    public interface Database
    {
        /// <summary>
        /// Exposed as an indexer named SummaryInformation; its argument defaults to 0.
        /// </summary>
        [IndexerName("SummaryInformation")]
        SummaryInfo this[[In] int UpdateCount = 0] { [MethodImpl(MethodImplOptions.PreserveSig), DispId(2)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [MethodImpl(MethodImplOptions.PreserveSig), DispId(3)][return: MarshalAs(UnmanagedType.Interface)]
        View OpenView([In, MarshalAs(UnmanagedType.BStr)] string Sql);
        [MethodImpl(MethodImplOptions.PreserveSig), DispId(4)]
        void Commit();

        [MethodImpl(MethodImplOptions.PreserveSig), DispId(7)]
        void Export([In, MarshalAs(UnmanagedType.BStr)] string Table, [In, MarshalAs(UnmanagedType.BStr)] string Folder, [In, MarshalAs(UnmanagedType.BStr)] string File);
    }
}
