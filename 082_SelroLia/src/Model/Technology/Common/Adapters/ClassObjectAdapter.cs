/*
 * Wraps a ClassObject behind IClassObject. It forwards Id and Guid and converts the class's
 * relations into ParameterGroupAdapter instances, so callers see only the interface types. The
 * wrapped class is fixed at construction and is returned again by both TechnologicalObjectClass
 * and GetCoreObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.Common.Adapters
{
    class ClassObjectAdapter : IClassObject
    {
        readonly ClassObject _technologicalObjectClass;

        public ClassObjectAdapter(ClassObject technologicalObjectClass)
        {
            _technologicalObjectClass = technologicalObjectClass ?? throw new ArgumentNullException("technologicalObjectClass");
        }

        public ClassObject TechnologicalObjectClass
        {
            get { return _technologicalObjectClass; } 
        }

        public int Id
        {
            get { return _technologicalObjectClass.Id; }
        }

        public Guid Guid
        {
            get { return _technologicalObjectClass.Guid; }
        }

        public IEnumerable<IParameterGroup> GetRelations()
        {
            // The Select is deferred, so each enumeration of the result creates a new adapter for
            // every group.
            return _technologicalObjectClass.GetRelations().Select(pg => new ParameterGroupAdapter(pg));
        }

        public IParameterGroup FindRelation(Guid guid)
        {
            var pg = _technologicalObjectClass.FindRelation(guid);

            // A missing relation yields null rather than an adapter around null, which
            // ParameterGroupAdapter's own guard would reject.
            return (pg != null) ? new ParameterGroupAdapter(pg) : null;
        }

        public ClassObject GetCoreObject()
        {
            return _technologicalObjectClass;
        }
    }
}
