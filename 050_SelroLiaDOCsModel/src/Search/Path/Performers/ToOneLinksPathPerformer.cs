/*
 * Follows a chain of to-one links from an object and returns the object at its end, or null as
 * soon as a link is missing, empty or leads to no object. For example, with link ids A then B,
 * object X linked by A to Y and Y by B to Z yields Z; if B is empty the result is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
	internal sealed class ToOneLinksPathPerformer : PathPerformer
	{
		public ToOneLinksPathPerformer(LinksPathPerformerSettings settings)
			: base(settings)
		{
			_linkIds = settings.LinkIds;
		}

		public override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
		{
			return (GetOneValueLanguageType().DataType, null);
		}

		public override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
		{
			return (typeof(ReferenceObject), null);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			var masterObject = _getMaster(referenceObject, hierarchyLink);
			foreach (var linkId in _linkIds)
			{
				// Each id is looked up first among direct to-one links, then among swapped to-one
				// links.
				var link = masterObject.Links.ToOne.Find(linkId) ?? masterObject.Links.SwappedToOne.Find(linkId);
				if (link == null || link.IsEmptyLinkedObjectsId)
					return null;

				// An unloaded link is resolved through the storage of the current object's
				// reference when that storage holds the slave group's reference; otherwise control
				// falls through to LinkedObject.
				if (link.State != LoadState.Loaded)
				{
					var storage = masterObject.Reference.FindStorageInReference();
					var reference = storage?.Get(link.LinkGroup.SlaveGroupId);
					if (reference != null)
					{
						masterObject = link.GetObjectFromReference(reference);
						if (masterObject != null)
							continue;

						return null;
					}
				}

				masterObject = link.LinkedObject;
				if (masterObject == null)
					return null;
			}

			return masterObject;
		}

		private readonly List<Int32> _linkIds;
	}
}
