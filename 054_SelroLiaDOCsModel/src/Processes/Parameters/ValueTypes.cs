/*
 * Defines two separate enums for how a process parameter value and a process variable get their
 * content. Both have Formula and ObjectParameter members with the same underlying values, 2 and 3,
 * but they are distinct types, so one cannot stand for the other without an explicit cast. Value
 * and ConnectedProperty are zero, the default for each.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Expressions.Tokens;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.File;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.ObjectTypes;
using SelroLia.DOCs.Model.References.ParameterEditors;
using SelroLia.DOCs.Model.References.Products;
using SelroLia.DOCs.Model.References.ProductStructureVariants;
using SelroLia.DOCs.Model.References.TechnologicalProcesses;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Assignments;
using SelroLia.DOCs.Model.Processes.Criteria;
using SelroLia.DOCs.Model.Processes.Criteria.Operations;
using SelroLia.DOCs.Model.Processes.Enums;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Templates;
using SelroLia.DOCs.Model.References.Structures;
using SelroLia.DOCs.Model.Processes.Ddl;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Objects;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
	public enum ValueTypes
	{
		Value,
		Variable,
		Formula,
		ObjectParameter,
		SetOfRoles,
	}

	public enum VariableTypes
	{
		ConnectedProperty,
		Constant,
		Formula,
		ObjectParameter,
	}
}
