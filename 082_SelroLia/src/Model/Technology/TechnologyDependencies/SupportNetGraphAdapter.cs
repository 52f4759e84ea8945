/*
 * Wraps a technology object as the owner of a dependency network graph. It enumerates graph
 * vertices from the object's child tree and links and fetches the attached scheme. It also reads
 * and writes the cycle time, keeping the value in its stored unit while exposing it in minutes.
 * SaveService.Add uses GetCoreObject to reach the wrapped object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Schemes.Scheme;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.References.Groups;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	public class SupportNetGraphAdapter : ISupportNetGraph
	{
		/// <summary>
		/// Guid справочника "Технологические зависимости"
		/// </summary>
		private static readonly Guid TechnologyDependenciesReferenceGuid = new Guid("b539c18a-d3e5-4ed1-87a9-2f9bcc93eebf");

		/// <summary>
		/// Guid справочника "Схема"
		/// </summary>
		private static readonly Guid SchemeReferenceGuid = new Guid("5c06ccbf-92be-4aeb-a8b2-24727270a697");
		/// <summary>
		/// Guid параметра "Цикл"
		/// </summary>
		private static readonly Guid CycleParameterGuid = new Guid("d4ff634c-8eda-41fc-81b9-e61110fac7aa");
		/// <summary>
		/// Guid связи "Ед. изм.» (Объект-Группа)"
		/// </summary>
		private static readonly Guid UnitForCycleParameterRelationGuid = new Guid("683baca3-ce92-4175-ae1b-35c9a1a40fb9");
		/// <summary>
		/// Guid единицы измерения "Минута"
		/// </summary>
		private static readonly Guid MinuteReferenceObjectGuid = new Guid("c63f08aa-ae67-4350-ba75-41b7d494d7ca");

		private static readonly Guid StructuredOperationClassGuid = new Guid("287fcff0-ca7a-46e7-8b28-1714bd5d6fb2");

		private readonly ReferenceObject _referenceObject;

		public SupportNetGraphAdapter(ReferenceObject referenceObject)
		{
			_referenceObject = referenceObject;
		}

		/// <summary>
		/// Depth-first walk over children using an explicit stack, reloading each level as it is
		/// reached. Only objects that are not deleted, not in the recycle bin, and have a to-many
		/// link to the dependencies reference are considered. A structured operation is not yielded
		/// itself; its children are queued instead.
		/// </summary>
		public IEnumerable<ISupportDependencies> GetVertices()
		{
			_referenceObject.Children.Reload();
			var stack = new Stack<ReferenceObjectCollection>();
			stack.Push(_referenceObject.Children);
			// Example: with children Op1, X and Op2, where both Op entries are structured, X is
			// yielded first, then Op2's children, then Op1's children, because the stack returns
			// the last pushed collection first.
			while (stack.Count > 0)
			{
				ReferenceObjectCollection collection = stack.Pop();
				foreach (ReferenceObject referenceObject in collection.Where(o => o.Links.ToMany.LinkGroups.Where(g => g.SlaveGroup?.Guid == TechnologyDependenciesReferenceGuid).Any()).Where(o => !o.IsDeleted && !o.IsInRecycleBin))
				{
					if (referenceObject.Class.Guid == StructuredOperationClassGuid)
					{
						referenceObject.Children.Reload();
						stack.Push(referenceObject.Children);
					}
					else
					{
						yield return DependenciesAdaptersFactory.CreateAdapter(referenceObject);
					}
				}
			}
		}

		/// <summary>
		/// The scheme must be a reference object, otherwise ArgumentException is thrown; it is
		/// linked through the scheme link group.
		/// </summary>
		public void AddGraph(IScheme schemeObject)
		{
			if (!(schemeObject is ReferenceObject referenceObject))
				throw new ArgumentException(Messages.TechnologySchemeObjectMustInheritReferenceObject);

			ParameterGroup schemeParameterGroup = GetSchemeParameterGroup();
			_referenceObject.AddLinkedObject(schemeParameterGroup.Guid, referenceObject);
		}

		public IScheme GetNetGraph()
		{
			ParameterGroup schemeParameterGroup = GetSchemeParameterGroup();
			// Returns null when nothing is linked or when the first linked object is not a scheme.
			return _referenceObject.GetObjects(schemeParameterGroup.Guid).FirstOrDefault() as IScheme;
		}

		public Unit GetUnit()
		{
			return _referenceObject.GetObject(UnitForCycleParameterRelationGuid) as Unit;
		}

		public void SetUnit(Unit unit)
		{
			_referenceObject.SetLinkedObject(UnitForCycleParameterRelationGuid, unit);
		}

		public double GetDurationInMinutes()
		{
			double duration = _referenceObject[CycleParameterGuid].GetDouble();
			Unit unit = GetUnit();
			if (unit == null)
				return duration;

			Unit minute = _referenceObject.Reference.Connection.References.Units.Find(MinuteReferenceObjectGuid);
			return UnitReference.Convert(duration, unit, minute);
		}

		/// <summary>
		/// The value is taken as minutes. With no unit set, minutes are chosen and stored first. A
		/// minute unit gets the value unchanged, and any other unit receives the value converted
		/// from minutes.
		/// </summary>
		public void SetCriticalPathTime(double value)
		{
			Unit unit = GetUnit();

			if (unit == null)
			{
				unit = _referenceObject.Reference.Connection.References.Units.Find(MinuteReferenceObjectGuid);
				SetUnit(unit);
			}

			if (unit.Guid == MinuteReferenceObjectGuid)
			{
				_referenceObject.Modify(r => r[CycleParameterGuid].Value = value);
				return;
			}

			Unit minute = _referenceObject.Reference.Connection.References.Units.Find(MinuteReferenceObjectGuid);
			double convertedValue = UnitReference.Convert(value, minute, unit);
			_referenceObject.Modify(r => r[CycleParameterGuid].Value = convertedValue);
		}

		public ReferenceObject GetCoreObject()
		{
			return _referenceObject;
		}

		private ParameterGroup GetSchemeParameterGroup()
		{
			// Throws when no to-many link group targets the scheme reference, so AddGraph and
			// GetNetGraph both require that link.
			if (!(_referenceObject.Links.ToMany.LinkGroups.FirstOrDefault(g => g.SlaveGroup?.Guid == SchemeReferenceGuid) is ParameterGroup result))
				throw new InvalidOperationException(Messages.TechnologyLinkToSchemesIsMissing);

			return result;
		}

		public override string ToString() => _referenceObject.ToString();
	}
}
