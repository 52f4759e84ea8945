/*
 * Exposes a procedure dialog record's name and dialog data as typed string parameters, looked up
 * by fixed field GUIDs. Its class is cast to ProcedureDialogsType.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.ProcedureDialogs
{
	public class ProcedureDialogReferenceObject : SpecialReferenceObject<ProcedureDialogsReference>
	{
		internal ProcedureDialogReferenceObject(ProcedureDialogsReference reference) : base(reference)
		{
		}

		public new ProcedureDialogsType Class => (ProcedureDialogsType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public StringParameter DialogsData => (StringParameter)this[FieldKeys.DialogsData];
        
		/// <summary>
		/// Field identifiers used with the indexer. The casts in Name and DialogsData expect these
		/// fields to be string parameters.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("78693C3E-8E67-4FF5-8600-BBA521EF07BE");
			public static readonly Guid DialogsData = new Guid("63555AE6-04C9-42A0-AF73-162230845EBF");
		}
	}
}
