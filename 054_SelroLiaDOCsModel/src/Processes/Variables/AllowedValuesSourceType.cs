/*
 * Says where a variable's allowed values come from: nowhere, a fixed list, or a formula. None is
 * zero, so a field of this type that was never set reads as None.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Expressions.Template;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Classifications;
using SelroLia.DOCs.Model.Processes.Ddl;
using SelroLia.DOCs.Model.Processes.Enums;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ObjectTypes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Structures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Templates;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	public enum AllowedValuesSourceType
	{
		None,
		List,
		Formula,
	}
}
