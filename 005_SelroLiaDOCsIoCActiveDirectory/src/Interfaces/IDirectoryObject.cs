/*
 * Declares a read-only view of a directory entry, with identity, naming and contact fields, plus a
 * validity check and a way to change the credentials used to reach it.
 */
using System;

namespace SelroLia.DOCs.IoC.ActiveDirectory.Interfaces;

public interface IDirectoryObject
{
    #region Params

    string SchemaClassName { get; }

    #endregion

    #region Properties

    bool IsUser { get; }

    string Name { get; }

    string Upn { get; }

    string Domain { get; }

    string ShortDomainName { get; }

    string Sid { get; }

    string LastName { get; }

    string FirstName { get; }

    string FullName { get; }

    string Login { get; }

    string Mail { get; }

    string BusinessPhone { get; }

    string HomePhone { get; }

    string Mobile { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Returns validity as a bool and passes the related exception back through the out parameter.
    /// </summary>
    bool IsValid(out Exception exception);

    void UpdateDirectoryEntryCredentials(string username, string password);

    #endregion
}
