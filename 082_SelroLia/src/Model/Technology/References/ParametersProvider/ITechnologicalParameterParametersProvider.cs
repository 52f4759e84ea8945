namespace SelroLia.Model.Technology.References.ParametersProvider
{
	/// <summary>
	/// Parameter with nominal, allowances, tolerance grade, litera and roughness.
	/// </summary>
	public interface ITechnologicalParameterParametersProvider : ITechnologicalObjectParametersProvider
	{
		string Name { get; set; }
		string Value { get; set; }
		double Nominal { get; set; }
		int Qualitet { get; set; }
		string Litera { get; set; }
		int RoughnessClass { get; set; }
		string RoughnessDescription { get; set; }
		/// <summary>
		/// The allowances are stored apart from Nominal; for example nominal 10 with upper
		/// allowance 0.1 and lower allowance -0.1.
		/// </summary>
		double UpperAllowance { get; set; }
		double LowerAllowance { get; set; }
		/// <summary>
		/// True while the value is being recalculated.
		/// </summary>
		bool Recalculating { get; }
	}
}
