/*
 * Base for flowchart activities that assign a property on a technological object. Each subclass
 * fixes the object kind through ObjectDefaultType, which drives both the caption shown for the
 * object and the check of its runtime type.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Base
{
	public abstract class AssignTechnologicalObjectPropertyActivityBase : AssignObjectPropertyActivityBase
	{
		protected abstract TechnologicalDefaultSupportedType ObjectDefaultType { get; }

		protected override string ObjectCaption => TechnologyAccessorManager.GetDefaultTypeName(ObjectDefaultType);

		protected override bool VerifyObjectType(Type objectType)
		{
			return TechnologyAccessorManager.GetDefaultSupportedType(objectType) == ObjectDefaultType;
		}
	}
}
