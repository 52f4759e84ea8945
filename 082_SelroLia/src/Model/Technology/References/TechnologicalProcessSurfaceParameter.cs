/*
 * Surface parameter at technological-process level. It gives the base class its three field GUIDs
 * for name, value and expression, and takes its default kvalitet and roughness class strings from
 * the process two masters above it.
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
	public class TechnologicalProcessSurfaceParameter : BaseTechnologicalSurfaceParameter<TechnologicalProcessSurfaceParametersReference>
	{
		internal static class Keys
		{
			public static Guid Name = new Guid(0x20D800B1, 0x2424, 0x4491, 0xA7, 0x03, 0x67, 0x08, 0x33, 0x68, 0x39, 0x33);
			public static Guid Value = new Guid(0xf789b473, 0xa429, 0x4cc1, 0xb8, 0xdc, 0x96, 0xe9, 0x5b, 0xad, 0x28, 0x9b);
			public static Guid Expression = new Guid(0x01de41be, 0x954d, 0x44db, 0x83, 0x99, 0x37, 0x2c, 0x96, 0x3a, 0xe3, 0x35);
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
			// Returns the objects of this reference whose class is this object's class or inherits
			// from it.
			return Reference.Objects.OfType<ReferenceObject>().Where(o => o.Class.IsInherit(Class.Guid));
		}

		public TechnologicalProcessSurfaceParameter(TechnologicalProcessSurfaceParametersReference reference) : base(reference)
		{
		}

		protected override string GetDefaultKvalitetString()
		{
			// MasterObject.MasterObject must be a TechnologicalProcess, or the cast throws
			// InvalidCastException; a null master gives NullReferenceException.
			return (string)((TechnologicalProcess)MasterObject.MasterObject).Kvalitet;
		}

		protected override string GetDefaultRoughnessClassString()
		{
			return (string)((TechnologicalProcess)MasterObject.MasterObject).RoughnessClass;
		}
	}
}
