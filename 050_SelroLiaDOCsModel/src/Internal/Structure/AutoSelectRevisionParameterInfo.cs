/*
 * Defines an editable Boolean system parameter for automatic revision selection. Unlike
 * ActualRevisionParameterInfo, it can be edited and is changed from the UI rather than the grid.
 * Name and Comment return the same resource text.
 */
using System;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class AutoSelectRevisionParameterInfo : SystemParameterInfo
	{
		public AutoSelectRevisionParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("98FCE80E-68BF-46A5-A281-CABE377F21BA"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.Boolean; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.AutoSelectRevisionText; }
		}

		public override string Comment
		{
			get { return Resources.Strings.Texts.AutoSelectRevisionText; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.AutoSelectRevision; }
		}

		/// <summary>
		/// ChangeFromUIAllowed together with CanEdit true makes this the only user-changeable flag
		/// among the revision parameters shown here.
		/// </summary>
		public override ParameterEditType EditType
		{
			get { return ParameterEditType.ChangeFromUIAllowed; }
		}

		public override bool CanEdit
		{
			get { return true; }
		}
	}
}
