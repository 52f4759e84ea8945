/*
 * Renames or removes a process variable wherever it is referenced: dialog layout and form markup,
 * variable collections and templates, event handlers and parameter values. Markup renames go
 * through the string overload of Replace, which finds bracketed references with a regular
 * expression and reports whether anything changed, so callers write the text back only then. The
 * Remove overloads walk three-level nested collections and drop matching entries. They prune an
 * enclosing collection only when that removal emptied it, either through a caller-supplied action
 * or by deleting its dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	static partial class VariableHelper
	{
		/// <summary>
		/// Returns the flag with the text, which comes back unchanged when it is null or empty or
		/// when no reference's last bracketed part equals oldName.
		/// </summary>
		public static Tuple<bool, string> Replace(string dialodData, string newName, string oldName)
		{
			var hasBeenChanged = false;
			if (!String.IsNullOrEmpty(dialodData))
			{
				var allMatches = _dialogVariableRegex.Matches(dialodData)
					.OfType<Match>()
					.SelectMany(m => m.Captures.OfType<Capture>().Select(o => o.Value))
					.ToArray();

				foreach (var oldFullName in allMatches)
				{
					var varName = oldFullName.LastIndexOf('[');
					// Takes the text between the last '[' and the final ']' as the name, so a
					// match ending in "[Amount]" with oldName "Amount" and newName "Total" becomes
					// its prefix plus "[Total]".
					var nameValue = oldFullName.Substring(varName + 1, oldFullName.Length - varName - 2);
					if (nameValue == oldName)
					{
						var nameStr = oldFullName.Substring(0, varName);
						var newFullName = $"{nameStr}[{newName}]";
						// string.Replace rewrites every occurrence of this matched reference in
						// the text, not only the current one.
						dialodData = dialodData.Replace(oldFullName, newFullName);
						hasBeenChanged = true;
					}
				}
			}

			return new Tuple<bool, string>(hasBeenChanged, dialodData);
		}

		public static void Replace(IEnumerable<DialogData> collection, string newName, string oldName)
		{
			// Layouts with null XML are skipped, and the property is assigned only when a
			// reference changed.
			foreach (var layoutXml in collection.Where(d => d.LayoutXml != null))
			{
				var (hasBeenChanged, dialodData) = Replace(layoutXml.LayoutXml, newName, oldName);
				if (hasBeenChanged)
					layoutXml.LayoutXml = dialodData;
			}
		}

		public static void Replace(ProcessVariableCollection collection, string newName, string oldName)
		{
			if (!String.IsNullOrEmpty(collection.FormDescription))
			{
				var (hasBeenChanged, dialodData) = Replace(collection.FormDescription, newName, oldName);
				if (hasBeenChanged)
					collection.FormDescription = dialodData;
			}


			// Besides the form markup, the variable that Find returns for the old name is renamed
			// in place.
			var column = collection.Find(oldName);
			if (column != null)
				column.Name = newName;
		}

		public static void Replace(VariablesTemplateCollection collection, string newName, string oldName)
		{
			foreach (var item in collection)
			{
				var column = item.Variables.Find(oldName);
				if (column != null)
					column.Name = newName;
			}
		}

		public static void Replace(IEnumerable<DialogUsingCollection> collection, string newName, string oldName)
		{
			// Flattens every dialog usage to its dialog, and OfType keeps only DialogData, which
			// also drops nulls.
			Replace(collection.SelectMany(d => d).Select(d => d.Dialog).OfType<DialogData>(), newName, oldName);
		}

		internal static void Replace(IEnumerable<ObjectProcessEventHandlerCollection> collection, string newName, string oldName)
		{
			// Looks through both nested levels and renames in place each variable handler whose
			// variable has the old name.
			foreach (var header in collection.SelectMany(h => h).SelectMany(h => h).OfType<ProcessEventVariableHandler>().Where(h => h.Variable.Name == oldName))
				header.Variable.Name = newName;
		}

		internal static void Replace(IEnumerable<ObjectParameterValueCollection> collection, string newName, string oldName)
		{
			foreach (var parameter in collection.SelectMany(p => p).SelectMany(p => p).OfType<ParameterVariableValue>().Where(o => o.VariableName == oldName))
				parameter.VariableName = newName;
		}

		internal static bool Remove(IEnumerable<ObjectProcessEventHandlerCollection> collection,
			string variableName, Action<ObjectProcessEventHandlerCollection> removeAction)
		{
			var hasBeenRemove = false;

			// ToArray snapshots each level so entries can be removed while looping over them.
			foreach (var objectProcessEventHandlerCollection in collection.ToArray())
			{
				var hasBeenRemoveGroupHandler = false;

				foreach (var processEventHandlerCollection in objectProcessEventHandlerCollection.ToArray())
				{
					var hasBeenRemoveHandler = false;

					foreach (var processEventVariableHandler in processEventHandlerCollection.OfType<ProcessEventVariableHandler>()
						.Where(h => h.Variable.Name == variableName).ToArray())
					{
						processEventHandlerCollection.Remove(processEventVariableHandler);
						hasBeenRemoveHandler = true;
					}

					// An inner collection is pruned only if this call emptied it, and one that was
					// already empty stays.
					if (!hasBeenRemoveHandler || processEventHandlerCollection.Count != 0)
						continue;

					objectProcessEventHandlerCollection.Remove(processEventHandlerCollection);
					hasBeenRemoveGroupHandler = true;
				}

				if (!hasBeenRemoveGroupHandler || objectProcessEventHandlerCollection.Count != 0)
					continue;

				// The caller decides how to detach the emptied outer collection, and the result is
				// true if this happened at least once.
				removeAction(objectProcessEventHandlerCollection);
				hasBeenRemove = true;
			}

			return hasBeenRemove;
		}

		internal static void Remove<TKey>(Dictionary<TKey, ObjectProcessEventHandlerCollection> collection, string variableName)
		{
			// Same pruning as the overload above, but an emptied value loses its dictionary key,
			// and looping over a snapshot keeps Remove legal.
			foreach (var e in collection.ToArray())
			{
				var objectProcessEventHandlerCollection = e.Value;

				var hasBeenRemoveGroupHandler = false;

				foreach (var processEventHandlerCollection in objectProcessEventHandlerCollection.ToArray())
				{
					var hasBeenRemoveHandler = false;

					foreach (var processEventVariableHandler in processEventHandlerCollection.OfType<ProcessEventVariableHandler>()
						.Where(h => h.Variable.Name == variableName).ToArray())
					{
						processEventHandlerCollection.Remove(processEventVariableHandler);
						hasBeenRemoveHandler = true;
					}

					if (!hasBeenRemoveHandler || processEventHandlerCollection.Count != 0)
						continue;

					objectProcessEventHandlerCollection.Remove(processEventHandlerCollection);
					hasBeenRemoveGroupHandler = true;
				}

				if (!hasBeenRemoveGroupHandler || objectProcessEventHandlerCollection.Count != 0)
					continue;

				collection.Remove(e.Key);
			}
		}

		/// <summary>
		/// Mirrors the handler removal for parameter values matched by VariableName, returning true
		/// when removeAction ran for at least one group.
		/// </summary>
		internal static bool Remove(IEnumerable<ObjectParameterValueCollection> collection, string variableName, Action<ObjectParameterValueCollection> removeAction)
		{
			var hasBeenRemoveGroupParameter = false;

			foreach (var objectParameterValueCollection in collection.ToArray())
			{
				var hasBeenRemove = false;

				foreach (var parameterValueCollection in objectParameterValueCollection.ToArray())
				{
					var hasBeenRemoveParameter = false;

					foreach (var parameterVariableValue in parameterValueCollection.OfType<ParameterVariableValue>()
						.Where(p => p.VariableName == variableName).ToArray())
					{
						parameterValueCollection.Remove(parameterVariableValue);
						hasBeenRemoveParameter = true;
					}

					if (!hasBeenRemoveParameter || parameterValueCollection.Count != 0)
						continue;

					objectParameterValueCollection.Remove(parameterValueCollection);
					hasBeenRemove = true;
				}

				if (!hasBeenRemove || objectParameterValueCollection.Count != 0)
					continue;

				removeAction(objectParameterValueCollection);
				hasBeenRemoveGroupParameter = true;
			}

			return hasBeenRemoveGroupParameter;
		}

		/// <summary>
		/// Dictionary form of the parameter pruning, where emptied groups lose their key.
		/// </summary>
		internal static void Remove<TKey>(Dictionary<TKey, ObjectParameterValueCollection> collection, string variableName)
		{
			foreach (var e in collection.ToArray())
			{
				var objectParameterValueCollection = e.Value;

				var hasBeenRemove = false;

				foreach (var parameterValueCollection in objectParameterValueCollection.ToArray())
				{
					var hasBeenRemoveParameter = false;

					foreach (var parameterVariableValue in parameterValueCollection.OfType<ParameterVariableValue>()
						.Where(p => p.VariableName == variableName).ToArray())
					{
						parameterValueCollection.Remove(parameterVariableValue);
						hasBeenRemoveParameter = true;
					}

					if (!hasBeenRemoveParameter || parameterValueCollection.Count != 0)
						continue;

					objectParameterValueCollection.Remove(parameterValueCollection);
					hasBeenRemove = true;
				}

				if (!hasBeenRemove || objectParameterValueCollection.Count != 0)
					continue;

				collection.Remove(e.Key);
			}
		}

		/// <summary>
		/// Matches four bracketed parts joined by any single character; the last two are lazy, so
		/// each ends at the earliest closing bracket that lets the match succeed, and the string
		/// Replace reads the name from the last part.
		/// </summary>
		private static readonly Regex _dialogVariableRegex = new Regex($@"\[{Guid.Empty}\].\[{Guid.Empty}\].\[.+?\].\[.+?\]", RegexOptions.Compiled);
	}
}
