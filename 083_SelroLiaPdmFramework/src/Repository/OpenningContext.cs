/*
 * Bundles what is known when something is opened: which kind of repository, the nomenclature item,
 * the linked object, raw context bytes, a read-only flag and the work session, plus three obsolete
 * fields.
 */
using System;
using SelroLia.PdmFramework.Document;
using SelroLia.PdmFramework.WorkSession;

namespace SelroLia.PdmFramework.Repository
{
	public class OpenningContext
	{
		/// <summary>
		/// FileRepository is the zero value and therefore the default of Repository.
		/// </summary>
		public enum RepositoryType
		{
			FileRepository,
			ProductRepostory
		}

		[Obsolete("Will be removed in next version")]
		public string Name { get; set; }

		[Obsolete("Will be removed in next version")]
		public string Denotation { get; set; }

		public RepositoryType Repository { get; set; }

		[Obsolete("Will be removed in next version")]
		public IEngineeringDocument Document { get; set; }

		public SelroLia.PdmFramework.Nomenclature.INomenclatureItem NomenclatureItem { get; set; }
		public SelroLia.PdmFramework.Structure.IReferenceItem LinkedObject { get; set; }
		/// <summary>
		/// Opaque byte array; null unless set.
		/// </summary>
		public byte[] Context { get; set; }
		public bool ReadOnly { get; set; }

		public IWorkSession WorkSession { get; set; }
	}
}
