/*
 * Represents a technology dependency that exists only in memory until Save writes it as a record
 * in the technology dependencies reference. Save creates that record from the current property
 * values and then adds it to the matching one-to-many link on the from-object's core object.
 * Deletion is handed to the pool that holds the dependency, keyed by its Id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.References.TechnologyDependencies;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    /// <summary>
    /// An in-memory dependency that is not yet stored: it gets a fresh Guid, and Save creates the
    /// record. The unit argument is assigned to Unit.
    /// </summary>
    public class DummyDependency : ITechnologyElementDependency
    {
        /// <summary>
        /// Save compares this Guid with the parameter group of each to-many link group on the
        /// from-object to pick the link that receives the new record.
        /// </summary>
        private static readonly Guid TechnologyDependenciesReferenceGuid = new Guid("b539c18a-d3e5-4ed1-87a9-2f9bcc93eebf");
        private readonly DependenciesPool _pool;
        private readonly ISupportDependencies _coreObject;
        /// <summary>
        /// The Id comes from the caller, but each instance gets a new Guid, so two instances built
        /// with the same Id still have different Guids.
        /// </summary>
        public DummyDependency(DependenciesPool pool, int id, ISupportDependencies coreObject, ISupportDependencies toObject, ISupportDependencies fromObject, DependencyType type, double delay, Unit unit)
        {
            _pool = pool;
            _coreObject = coreObject;
            Id = id;
            Guid = Guid.NewGuid();
            Type = type;
            FromObject = fromObject;
            ToObject = toObject;
            Delay = delay;
            Unit = unit;
        }
        public int Id { get; }
        public Guid Guid { get; }
        public DependencyType Type { get; set; }
        public ISupportDependencies FromObject { get; set; }
        public ISupportDependencies ToObject { get; set; }
        public double Delay { get; set; }
        public Unit Unit { get; set; }
        public double GetDelayInMinutes()
        {
            // Always throws, so an unsaved dependency cannot give its delay in minutes.
            throw new NotSupportedException();
        }
        public void Save()
        {
            // The new record is created through the connection of the to-object's core object,
            // which also becomes the record's target.
            ReferenceObject coreObject = ToObject?.GetCoreObject();
            var technologyDependenciesReferences = new TechnologyDependenciesReference(coreObject.Reference.Connection);
            TechnologyDependenciesReferenceObject dependencyObject = technologyDependenciesReferences.CreateReferenceObject();
            // With no from-object, Save returns after the record is created but before any field
            // is set or EndChanges is called.
            if (FromObject is null)
            {
                return;
            }

            dependencyObject.SetFromTechnologyObject(FromObject.GetCoreObject());
            dependencyObject.DependencyType.Value = (int)Type;
            dependencyObject.SetToTechnologyObject(coreObject);
            dependencyObject.Delay.Value = Delay;
            dependencyObject.SetDelayUnits(Unit);
            dependencyObject.EndChanges();
            FromObject.GetCoreObject().Modify(details => {
                // If the matching group is not a OneToManyLink, the cast yields null and the same
                // exception is thrown as when no group matches.
                var linkGroup = details.Links.ToMany.FirstOrDefault(g => g.LinkReference.ParameterGroup.Guid == TechnologyDependenciesReferenceGuid) as SelroLia.DOCs.Model.References.Links.OneToManyLink;
                if (linkGroup is null)
                {
                    throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.TechnologyLinkToTechnologyDependenciesIsMissing);
                }

                linkGroup.AddLinkedObject(dependencyObject);
            }, true, false, false);
        }
        public void Delete()
        {
            // The pool removes the dependency by Id, and nothing else is changed here.
            _pool.Delete(Id);
        }
        public ValueTask DeleteAsync()
        {
            Delete();
            // A default ValueTask is already completed, so the delete has finished by the time the
            // call returns.
            return default;
        }
    }
}
