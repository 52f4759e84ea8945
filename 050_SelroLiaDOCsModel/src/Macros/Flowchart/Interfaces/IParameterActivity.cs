/*
 * Lets a flowchart activity expose a string workflow input argument named Parameter.
 */
using System.Activities;
using System.Drawing.Design;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IParameterActivity
	{
		#region Свойства

		InArgument<string> Parameter { get; set; }

		#endregion
	}
}
