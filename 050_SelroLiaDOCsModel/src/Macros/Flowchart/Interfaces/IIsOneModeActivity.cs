/*
 * Lets a flowchart activity expose a Boolean input argument named IsOne.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IIsOneModeActivity
	{
		InArgument<bool> IsOne { get; set; }
	}
}
