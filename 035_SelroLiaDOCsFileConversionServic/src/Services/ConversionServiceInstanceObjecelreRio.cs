/*
 * Finds the conversion service instance whose Name field equals the given name. It builds a filter
 * with a single equality term and returns the first match, typed as
 * InstanceConversionServiceReferenceObject.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.References.instanceConversionServices;

namespace SelroLia.DOCs.FileConversionService.Services
{
    internal static class ConversionServiceInstanceObjecelreRio
    {
        public static InstanceConversionServiceReferenceObject Create(Model.ServerConnection connection, string name)
        {
            var reference = new InstanceConversionServicesReference(connection);
            {
                using (var filter = new Filter(reference.ParameterGroup))
                using (var term = new ReferenceObjectTerm(filter.Terms))
                {
                    term.Path.AddParameter(reference.ParameterGroup[InstanceConversionServiceReferenceObject.FieldKeys.Name]);
                    term.Operator = ComparisonOperator.Equal;
                    term.Value = name;

                    // If nothing matches, or the first match is of another type, the as-cast gives
                    // null, which is reported as InvalidOperationException with the name formatted
                    // into the resource message. Any further matches are ignored.
                    var referenceObject = reference.Find(filter).FirstOrDefault() as InstanceConversionServiceReferenceObject;
                    if (referenceObject is null)
                    {
                        throw new InvalidOperationException(string.Format(Properties.Resources.InstancesConversionServiceNotFound, name));
                    }

                    return referenceObject;
                }
            }
        }
    }
}
