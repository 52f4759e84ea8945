/*
 * Supplies sketch data for an assembly technological operation. It offers no variables, lists the
 * files linked to the operation's assembly node followed by one dynamic CAD assembly entry, and
 * refuses to serve as an expression source.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Model.Technology.SketchSources.Exceptions;

namespace SelroLia.Model.Technology.SketchSources
{
	public class AssemblyNodeDraftSource : ISketchDataProvider
	{
		public IReadOnlyList<IVariable> GetVariables()
		{
			return new IVariable[0];
		}

		public IReadOnlyList<IFileObject> GetFiles(TechnologyElement selectedReferenceObject)
		{
			// Any other kind of element, including null, yields an empty list rather than an
			// error.
			if (!(selectedReferenceObject is AssemblyTechnologicalOperation assemblyOperation))
				return new List<IFileObject>();

			var assemblyNode = assemblyOperation.GetAssemblyNode();
			if (assemblyNode == null)
				return new List<IFileObject>();

			var result = assemblyNode.GetAllLinkedFiles().Select(file => new FileObjectAdapter(file)).Cast<IFileObject>().ToList();
			// The dynamic entry is appended last, and only when an assembly node exists.
			result.Add(new DynamicCadAssemblyFile());
			return result;
		}

		public string SourceNameForExpression
		{
			get { throw new WrongSourceNameException(Messages.AssemblyNodeCannotBeSourceForExpression); }
		}

		public IFileObject CurrentSourceFile { get; set; }

		public override string ToString()
		{
			return Texts.AssemblyNode;
		}
	}
}
