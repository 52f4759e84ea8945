/*
 * Wraps a stored dependency reference object as an ITechnologyElementDependency. Values given to
 * the constructor are held in settable properties, and Save writes all of them back to the stored
 * object in one Modify call. Delete and DeleteAsync delete the stored object itself.
 * GetDelayInMinutes converts the delay to minutes through the units reference of the object's
 * connection.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.References.TechnologyDependencies;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    public class Dependency : ITechnologyElementDependency
    {
        /// <summary>
        /// Guid used to look up the minute unit in the units reference when converting delays.
        /// </summary>
        private static readonly Guid MinuteReferenceObjectGuid = new Guid("c63f08aa-ae67-4350-ba75-41b7d494d7ca");
        private readonly TechnologyDependenciesReferenceObject _technologyDependenciesReferenceObject;
        public Dependency(TechnologyDependenciesReferenceObject technologyDependenciesReferenceObject, int id, Guid guid, DependencyType dependencyType, ISupportDependencies from, ISupportDependencies to, double delay, Unit unit)
        {
            _technologyDependenciesReferenceObject = technologyDependenciesReferenceObject;
            Id = id;
            Guid = guid;
            FromObject = from;
            ToObject = to;
            Delay = delay;
            Unit = unit;
            Type = dependencyType;
        }
        public int Id { get; }
        public Guid Guid { get; }
        public DependencyType Type { get; set; }
        public ISupportDependencies FromObject { get; set; }
        public ISupportDependencies ToObject { get; set; }
        public double Delay { get; set; }
        public Unit Unit { get; set; }
        /// <summary>
        /// With no unit, Delay is returned unchanged. Otherwise the minute unit is looked up
        /// through the wrapped object's connection, and Delay is converted from Unit to that unit.
        /// </summary>
        public double GetDelayInMinutes()
        {
            double delay = Delay;
            if (Unit is null)
            {
                return delay;
            }

            Unit minuteUnitReferenceObject = _technologyDependenciesReferenceObject.Reference.Connection.References.Units.Find(MinuteReferenceObjectGuid);
            return UnitReference.Convert(delay, Unit, minuteUnitReferenceObject);
        }
        public void Save()
        {
            // Writes delay, unit, both endpoints and the type in a single Modify. A null
            // FromObject or ToObject passes null as the core object.
            _technologyDependenciesReferenceObject.Modify(o => {
                o.Delay.Value = Delay;
                o.SetDelayUnits(Unit);
                o.SetFromTechnologyObject(FromObject?.GetCoreObject());
                o.SetToTechnologyObject(ToObject?.GetCoreObject());
                o.DependencyType.Value = (int)Type;
            }, true, false, false);
        }
        public void Delete()
        {
            _technologyDependenciesReferenceObject.Delete();
        }
        public ValueTask DeleteAsync()
        {
            return _technologyDependenciesReferenceObject.DeleteAsync();
        }
    }
}
