/*
 * Gives derived contexts a GUID-to-id dictionary and a check that rejects any entry left at 0. The
 * check throws one ParameterNotFound fault that names every missing GUID at once, rather than
 * stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
    internal abstract class DataContextBase
    {
        protected Dictionary<Guid, int> _parametersDictionary;

        protected void ValidateParameters()
        {
            KeyValuePair<Guid, int>[] invalidParametersArray = _parametersDictionary.Where( kp => kp.Value == 0 ).ToArray();
            if( invalidParametersArray.IsEmpty() )
                return;

            StringBuilder stringBuilder = CacheStringBuilder.GetBuilder();
            // With two missing entries the message reads "guids = {first} {second}", each GUID
            // preceded by a space.
            stringBuilder.Append( "guids =");

            foreach( KeyValuePair<Guid, int> keyValuePair in invalidParametersArray )
            {
                stringBuilder.Append( $" {keyValuePair.Key}" );
            }

            throw Fault.Build( FaultType.ParameterNotFound, CacheStringBuilder.GetString(stringBuilder) ?? "" );
        }
    }
}
