using SelroLia.Model.Technology.Common.Interfaces;

// ReSharper disable once CheckNamespace
namespace SelroLia.Model.Technology.AssemblyNodeSupporting
{
	/// <summary>
	/// The link is null when the node was built from an object alone.
	/// </summary>
	public interface IAssemblyNodeInfo
	{
		IComplexHierarchyLink Link { get; }
		ICompositionObject Object { get; }
	}
}
