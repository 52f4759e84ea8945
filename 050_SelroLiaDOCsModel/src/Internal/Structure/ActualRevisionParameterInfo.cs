/*
 * Describes a hidden Boolean system parameter that marks whether an object is the actual revision.
 * It has a fixed identity and cannot be edited or viewed, and its access status is reported as
 * denied. Search terms on it are built by the inherited GetPreparedTermGroupItem instead of any
 * override of the general term-building path.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ActualRevisionParameterInfo : SystemParameterInfo
	{
		public ActualRevisionParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			// A new Guid is parsed from the same literal on every read, so all instances report an
			// equal identity.
			get { return new Guid("9B4D87E3-4D97-41EB-83B3-F30027DC916A"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.Boolean; }
		}

		public override int Length
		{
			// -1 is also the Length that ClassParameterInfo and ClientViewParameterInfo report.
			get { return -1; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.ActualRevisionText; }
		}

		public override string Comment
		{
			get { return Name; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.IsActualRevision; }
		}

		public override bool CanEdit
		{
			get { return false; }
		}

		public override bool IsVisible
		{
			get { return false; }
		}

		public override ParameterActivityStatus ActivityStatus
		{
			get { return ParameterActivityStatus.AccessDenied; }
		}

		public override ParameterEditType EditType
		{
			// EditType still permits grid changes even though CanEdit is false, so the two flags
			// are independent inputs for whatever reads them.
			get { return ParameterEditType.ChangeFromGridAllowed; }
		}

		internal override TermGroupItem GetTermGroupItem(Term term, MacroContext formulaContext)
		{
			// The term and macro context are passed unchanged to the inherited preparation helper.
			return GetPreparedTermGroupItem(term, formulaContext);
		}
	}
}
