namespace SelroLia.DOCs.Common.PreprocessorFunctions
{
	/// <summary>
	/// A function that takes arguments: "$NAME$(a, b)". Name is written with its dollar signs.
	/// </summary>
	public abstract class BasePreprocessorFunction
	{
		protected BasePreprocessorFunction(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public abstract PreprocessorFuncResult Execute(Preprocessor preprocessor, int lineNumber, params string[] arguments);
	}

	/// <summary>
	/// $ENV_VAR$(NAME): the value of an environment variable, empty when it is not set.
	/// </summary>
	internal sealed class EnvVarFunction : BasePreprocessorFunction
	{
		public EnvVarFunction() : base(FunctionConsts.Names.EnvVar)
		{
		}

		public override PreprocessorFuncResult Execute(Preprocessor preprocessor, int lineNumber, params string[] arguments)
		{
			if (arguments == null || arguments.Length == 0 || string.IsNullOrWhiteSpace(arguments[0]))
				return PreprocessorFuncResult.Build(string.Empty, 0);

			return PreprocessorFuncResult.Build(System.Environment.GetEnvironmentVariable(arguments[0].Trim()) ?? string.Empty, 1);
		}
	}

	/// <summary>
	/// $SPECIAL_FOLDER$(Name): the path of a System.Environment.SpecialFolder, empty for an unknown name.
	/// </summary>
	internal sealed class SpecialFolderFunction : BasePreprocessorFunction
	{
		public SpecialFolderFunction() : base(FunctionConsts.Names.SpecialFolder)
		{
		}

		public override PreprocessorFuncResult Execute(Preprocessor preprocessor, int lineNumber, params string[] arguments)
		{
			if (arguments == null || arguments.Length == 0
				|| !System.Enum.TryParse(arguments[0].Trim(), true, out System.Environment.SpecialFolder folder))
				return PreprocessorFuncResult.Build(string.Empty, 0);

			return PreprocessorFuncResult.Build(System.Environment.GetFolderPath(folder), 1);
		}
	}
}
