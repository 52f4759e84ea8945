/*
 * Callback delegates that receive a collection of solutions and return a bool, either
 * synchronously or as a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Utils
{
	public delegate bool CallbackSolutions(ICollection<CallbackSolution> solutions);
    public delegate Task<bool> CallbackSolutionsAsync(ICollection<CallbackSolution> solutions);
}
