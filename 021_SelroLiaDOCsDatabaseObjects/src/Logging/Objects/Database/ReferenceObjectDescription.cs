/*
 * Describes one reference object for the log as a mutable set of data: identity, class, state,
 * stage, activity dates, parent and children, parameter values, links and signatures. The
 * extension helper merges two descriptions by adding to the destination each source parameter
 * whose id the destination does not yet have.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database
{
	[System.Diagnostics.DebuggerDisplay("Object=[{ObjectDescription}]; Parameters count={ParameterValues.Count}; Linked count= {LinkedObjects.Count}; Signatures count: {Signatures.Count}")]
	public sealed class ReferenceObjectDescription
	{
		/// <summary>
		/// The setter throws on null, so ObjectDescription is never null. Until it is set, it holds
		/// an empty name with Guid.Empty.
		/// </summary>
		public ObjectGuidNameDescription ObjectDescription
		{
			get => _objectDescription;
			set => _objectDescription = (value == null)
				? throw new ArgumentNullException(nameof(value))
				: value;
		}
		public string ReferenceName { get; set; }

		public Guid ReferenceGuid { get; set; }

		/// <summary>
		/// Class, stage and linked-object descriptions start as CreateEmpty objects rather than
		/// null, so readers can use them without null checks.
		/// </summary>
		public ObjectClassGuidNameDescription ClassDescription { get; set; } = ObjectClassGuidNameDescription.CreateEmpty();

		public ReferenceDataObject.States ObjectState { get; set; }

		public ObjectStageGuidNameDescription StageDescription { get; set; } = ObjectStageGuidNameDescription.CreateEmpty();

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public ReferenceObjectDescription ParentObject { get; internal set; }

		/// <summary>
		/// ParentObject and Child have internal setters, so only code in this assembly can build
		/// the object tree. Child starts as an empty list.
		/// </summary>
		public List<ReferenceObjectDescription> Child { get; internal set; } = new List<ReferenceObjectDescription>(0);

		public List<ParameterValue> ParameterValues { get; } = new List<ParameterValue>();

		public ObjectGuidNameDescription NomenclatureLinkedObject { get; set; } = ObjectGuidNameDescription.CreateEmpty();

		public ObjectGuidNameDescription LinkedObject { get; set; } = ObjectGuidNameDescription.CreateEmpty();

		public ObjectClassGuidNameDescription LinkedObjectClass { get; set; } = ObjectClassGuidNameDescription.CreateEmpty();

		public List<LogLinkXML> LinkedObjects { get; } = new List<LogLinkXML>(0);

		public List<SignatureDescription> Signatures { get; } = new List<SignatureDescription>(0);

		public int Version { get; set; } = 0;


		private ObjectGuidNameDescription _objectDescription = new ObjectGuidNameDescription(string.Empty, Guid.Empty);
	}

	internal static class ReferenceObjectDescriptionExtensions
	{
		/// <summary>
		/// Only ParameterValues is merged. Every other field of dst is left as it is, and a null
		/// argument throws ArgumentNullException.
		/// </summary>
		public static void CopyAbsentData(ReferenceObjectDescription src, ReferenceObjectDescription dst)
		{
			if (src == null) throw new ArgumentNullException(nameof(src));
			if (dst == null) throw new ArgumentNullException(nameof(dst));

			CopyAbsentParameters(src.ParameterValues, dst.ParameterValues);
		}

		private static void CopyAbsentParameters(List<ParameterValue> srcParameters, List<ParameterValue> dstParameters)
		{
			if (srcParameters == null) throw new ArgumentNullException(nameof(srcParameters));
			if (dstParameters == null) throw new ArgumentNullException(nameof(dstParameters));

			foreach (var srcParameter in srcParameters)
			{
				// Parameters are matched by ParameterId only. Example: src ids 1, 2, 3 and dst id
				// 2 give dst 2, 1, 3, sharing the same instances as src. If src holds id 1 twice
				// and dst has none, the first is added and the second is then found by Any and
				// skipped.
				bool isParameterExist = dstParameters.Any(dstParameter => dstParameter.ParameterId == srcParameter.ParameterId);

				if (isParameterExist == false)
				{
					dstParameters.Add(srcParameter);
				}
			}
		}
	}
}
