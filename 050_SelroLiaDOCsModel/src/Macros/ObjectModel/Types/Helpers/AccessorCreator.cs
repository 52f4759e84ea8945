/*
 * Builds the macro accessor for a reference object. A cast delegate registered for the object's
 * class, or for its nearest base class that has one, gets the first try; the context's
 * CreateObject is the fallback.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;

using static SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers.AccessorManager;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers
{
	public static class AccessorCreator
	{
		public static ObjectAccessor CreateObject(ReferenceObject referenceObject, MacroContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			if (referenceObject == null)
			{
				return null;
			}

			var castFunc = GetCastFunc(referenceObject.Class);
			if (castFunc != null)
			{
				var accessor = castFunc(context, referenceObject);
				if (accessor != null)
				{
					return accessor;
				}
			}

			// Reached when no delegate is found or when the delegate returns null.
			return context.CreateObject(referenceObject);
		}

		private static Func<MacroContext, ReferenceObject, ObjectAccessor> GetCastFunc(ClassObject classObject)
		{
			if (classObject == null)
			{
				return null;
			}

			Guid referenceGuid = classObject.Classes.Owner.ReferenceGroup.ReferenceInfo.Guid;
			Guid classGuid = classObject.Guid;

			// An entry applies when its Reference equals the Guid of the reference that owns the
			// class and its Classes is either null, which accepts any class, or lists this class's
			// Guid.
			var func = AvailableAccessorTypes.FirstOrDefault(at => at.Reference == referenceGuid && (at.Classes?.Contains(classGuid) ?? true))?.CastFunc;
			if (func == null)
			{
				// Recurses up the Base chain and ends with null at a class that has no base.
				return GetCastFunc(classObject.Base);
			}
			return func;
		}
	}
}
