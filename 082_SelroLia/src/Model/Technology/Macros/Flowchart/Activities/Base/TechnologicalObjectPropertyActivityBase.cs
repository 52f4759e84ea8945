/*
 * Base for flowchart activities that read a technological object's property. ObjectDefaultType,
 * fixed by each subclass, supplies the caption and accepts only runtime types that
 * TechnologyAccessorManager maps to that same kind.
 */
using System;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Base
{
	public abstract class TechnologicalObjectPropertyActivityBase : ObjectPropertyActivityBase
	{
		protected abstract TechnologicalDefaultSupportedType ObjectDefaultType { get; }

		protected override string ObjectCaption => TechnologyAccessorManager.GetDefaultTypeName(ObjectDefaultType);

		protected override bool VerifyObjectType(Type objectType)
		{
			return TechnologyAccessorManager.GetDefaultSupportedType(objectType) == ObjectDefaultType;
		}
	}
}
