/*
 * Serializable parameters of an object stage record; each member is paired with an uppercase XML
 * name, and User and IsActual share the names USERID and ISACTUAL with SignatureParameter.
 */
using System;
using SelroLia.DOCs.Common.Serialization;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Stages
{
	[Serializable]
	public enum ObjectStageParameter
	{
		[XmlName("STAGE")]
		Stage,

		[XmlName("STARTDATE")]
		StartDate,

		[XmlName("ENDDATE")]
		EndDate,

		[XmlName("USERID")]
		User,

		[XmlName("ISACTUAL")]
		IsActual,
	}
}
