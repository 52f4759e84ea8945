/*
 * Internal kinds of server event source: reference, folder and object.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
    internal enum ServerEventSource
    {
        Reference,
        Folder,
        Object,
    }
}
