/*
 * Builds an accessor of type T for a technological object by calling T's constructor through
 * reflection. The constructor receives the object, or an object related to it, together with the
 * shared server connection. The object being visited picks the matching Visit overload, and the
 * caller then reads Result. Each visit overwrites Result, so it holds only the accessor for the
 * last object visited.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;
using SelroLia.Model.Technology.References.Common;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions
{
	public class AccessorVisitor<T> : ITechnologicalObjectsVisitor
		where T : AccessorBase
	{
		readonly ServerConnection _connection;

		public AccessorVisitor(ServerConnection connection)
		{
			_connection = connection;
		}

		public T Result { get; private set; }

		public void Visit(PieceSelectionObject pieceSelection)
		{
			// Activator picks the T constructor whose parameters fit the argument types; if there
			// is none, MissingMethodException is thrown and Result keeps its previous value.
			Result = (T)Activator.CreateInstance(typeof(T), pieceSelection, _connection);
		}

		public void Visit(StructureTechnologicalElement technologicalElement)
		{
			// The accessor wraps the element's Process, not the element itself.
			Result = (T)Activator.CreateInstance(typeof(T), technologicalElement.Process, _connection);
		}

		public void Visit(StructuredGroupDSE structuredGroup)
		{
			// Parents are tried in a fixed order, so a group with both ParentGroupTP and
			// ParentGroupOperation set gets an accessor for the TP parent. A group with no parent
			// set throws NotSupportedException.
			if (structuredGroup.ParentGroupTP != null)
				Result = (T)Activator.CreateInstance(typeof(T), structuredGroup.ParentGroupTP, _connection);
				
			else if (structuredGroup.ParentGroupOperation != null)
				Result = (T)Activator.CreateInstance(typeof(T), structuredGroup.ParentGroupOperation, _connection);

			else if (structuredGroup.ParentGroupStep != null)
				Result = (T)Activator.CreateInstance(typeof(T), structuredGroup.ParentGroupStep, _connection);

			else
				throw new NotSupportedException();
		}

		public void Visit(StructuredTechnologicalProcess techProcess)
		{
			Result = (T)Activator.CreateInstance(typeof(T), techProcess, _connection);
		}

		public void Visit(StructuredTechnologicalStep step)
		{
			Result = (T)Activator.CreateInstance(typeof(T), step, _connection);
		}

		public void Visit(StructuredTechnologicalOperation operation)
		{
			Result = (T)Activator.CreateInstance(typeof(T), operation, _connection);
		}
	}
}
