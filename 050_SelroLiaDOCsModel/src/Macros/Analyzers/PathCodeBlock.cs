/*
 * Path block that holds its bound ReferencePath and, when performer settings can be created for
 * that path, a performer built by the formula context. Both properties stay null until SetPath
 * runs, which PathParser does after parsing.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal abstract class PathCodeBlock : CodeBlock
	{
		public ReferencePath Path
		{
			get;
			private set;
		}
        public PathPerformer PathPerformer
        {
            get;
            private set;
        }

        public void SetPath(ReferencePath path, IFormulaContext context)
		{
			Path = path;

			var pathPerformerSettings = PathPerformerSettings.Create(path);
			if (pathPerformerSettings is not null)
				PathPerformer = context.Build(pathPerformerSettings);
		}

    }
}
