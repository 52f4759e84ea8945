/*
 * Flowchart activity contract with a bool input argument named IsOne.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IIsOneModeActivity
	{
		InArgument<bool> IsOne { get; set; }
	}
}
