/*
 * Resolves a search value to a ClassObject. An instance is returned as is. Otherwise the value is
 * looked up in the class tree of the master group reached through a ReferenceObjectTerm's path, by
 * int id, by Guid or by its string form.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal static class ClassObjectFinderHelper
    {
        internal static ClassObject Find( object value, Term source )
        {
            var second = value as ClassObject;

            if ( second != null )
                return second;

            var referenceObjectSource = source as ReferenceObjectTerm;

            ParameterGroup group = referenceObjectSource?.Path?.MasterGroup;

            // Without a reference term whose path has a master group there is no class tree to
            // search, so any value that is not a ClassObject fails here.
            if ( group == null )
                throw new InvalidOperationException();

            Model.Classes.ClassTree classes = group.Classes;

            if ( value is int id )
                return classes.Find( id );

            if ( value is Guid guid )
                return classes.Find( guid );

            return classes.Find( value.ToString() );
        }
    }
}
