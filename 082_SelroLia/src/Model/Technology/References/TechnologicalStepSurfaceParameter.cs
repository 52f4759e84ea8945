/*
 * Surface parameter at technological-step level. It finds its parent operation three masters up
 * and its step surface one master up, and takes its default kvalitet and roughness class strings
 * from that operation. For the parent kvalitet and roughness class, it first looks for the
 * matching process-level surface parameter and falls back to the base implementation when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References
{
	public class TechnologicalStepSurfaceParameter : BaseTechnologicalSurfaceParameter<TechnologicalStepSurfaceParametersReference>
	{
		internal static class Keys
		{
			public static Guid Name = new Guid(0x84d392ae, 0xf206, 0x494b, 0x8f, 0xae, 0x27, 0xe0, 0x72, 0xd9, 0x5b, 0xf4);
			public static Guid Value = new Guid(0x72b236f7, 0x53c3, 0x4676, 0x8e, 0x63, 0xc4, 0x82, 0x98, 0x75, 0x14, 0x14);
			public static Guid Expression = new Guid(0xcae33c4e, 0x892b, 0x4305, 0x88, 0x63, 0xc0, 0x1d, 0xc5, 0x06, 0x16, 0x3f);
		}

		protected override Guid NameGuid
		{
			get { return Keys.Name; }
		}

		protected override Guid ValueGuid
		{
			get { return Keys.Value; }
		}

		protected override Guid ExpressionGuid
		{
			get { return Keys.Expression; }
		}

		protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
		{
			return Reference.Objects.OfType<ReferenceObject>().Where(o => o.Class.IsInherit(Class.Guid));
		}

		private TechnologicalOperation ParentOperation
		{
			// The three MasterObject hops must end at a TechnologicalOperation, or the cast
			// throws.
			get { return (TechnologicalOperation)MasterObject.MasterObject.MasterObject; }
		}

		private TechnologicalStepSurface ParentSurface
		{
			get { return (TechnologicalStepSurface)MasterObject; }
		}

		public TechnologicalStepSurfaceParameter(TechnologicalStepSurfaceParametersReference reference) : base(reference)
		{
		}

		protected override string GetDefaultKvalitetString()
		{
			return (string)ParentOperation.Kvalitet;
		}

		protected override int GetParentKvalitet()
		{
			// The Kvalitet of the matching process parameter takes precedence; the base rule
			// applies only when no such parameter is found.
			TechnologicalProcessSurfaceParameter tpSrfParam = FindBaseSurfaceParameter();
			if (tpSrfParam != null)
				return tpSrfParam.Kvalitet;
			return base.GetParentKvalitet();
		}

		protected override int GetParentRoughnessClass()
		{
			TechnologicalProcessSurfaceParameter tpSrfParam = FindBaseSurfaceParameter();
			if (tpSrfParam != null)
				return tpSrfParam.RoughnessClass;
			return base.GetParentRoughnessClass();
		}

		private TechnologicalProcessSurfaceParameter FindBaseSurfaceParameter()
		{
			var tp = ParentOperation.GetTP();
			// Both lookups reload their collections first, so each call searches the current
			// contents.
			tp.SurfaceGroup.Objects.Reload();

			// A process surface matches only when both the surface text and the copy number agree;
			// for example, text "A" with copy 2 matches a process surface "A" with copy 2, not "A"
			// with copy 1.
			var tpSurface = tp.SurfaceGroup.Objects.OfType<TechnologicalProcessSurface>().FirstOrDefault(o => o.SrfcTxt.GetString() == ParentSurface.SrfcTxt.GetString() && o.CopyNmbr.GetInt32() == ParentSurface.CopyNmbr.GetInt32());

			if (tpSurface != null)
			{
				tpSurface.SurfaceParameters.Objects.Reload();
				// Within that surface, the parameter is matched by the string value of Name.
				return tpSurface.SurfaceParameters.Objects.OfType<TechnologicalProcessSurfaceParameter>().FirstOrDefault(o => o.Name.GetString() == Name.GetString());
			}
			return null;
		}

		protected override string GetDefaultRoughnessClassString()
		{
			return (string)((TechnologicalOperation)MasterObject.MasterObject.MasterObject).Roughless;
		}
	}
}
