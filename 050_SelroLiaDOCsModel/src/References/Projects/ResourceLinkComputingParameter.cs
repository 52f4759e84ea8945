/*
 * Stores a double value for the parameter. A write made while the owning resource link is changing
 * makes that link recompute its value. ForceSetValue stores the value without this step.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
	#region Using Directives

	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.Common.Properties;

	#endregion
	/// <summary>
	/// Параметр, который отвечает за вычисляемость значения в ресурсу
	/// </summary>
	public class ResourceLinkComputingParameter : DoubleParameter
	{
		public ResourceLinkComputingParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		protected override object GetValue()
		{
			return base.GetValue();
		}

		protected override void SetValue(object value)
		{
			base.SetValue(value);

			// The owner's object may not be a resource link, so ResourceLink can be null.
			if (ResourceLink != null && ResourceLink.Changing)
			{
				ResourceLink.UpdateValue();
			}
		}
	
		/// <summary>
		/// Unlike the SetValue override, this never calls UpdateValue on the link.
		/// </summary>
		public void ForceSetValue(object value)
		{
			base.SetValue(value);
		}

		/// <summary>
		/// The hard cast throws if Owner is not a ReferenceObjectParameters.
		/// </summary>
		private ResourceLinkReferenceObject ResourceLink => ((ReferenceObjectParameters)Owner).Object as ResourceLinkReferenceObject;
	}
}
