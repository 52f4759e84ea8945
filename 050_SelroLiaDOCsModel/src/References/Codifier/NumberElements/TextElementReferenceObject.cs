/*
 * Token that outputs fixed text, its own Name field, ignoring the object being numbered;
 * GetTestValue therefore passes null.
 */
namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	public class TextElementReferenceObject : NumberElementsReferenceObject
	{
		/// <summary>
		/// Переопределение решения о том, где искать значения.
		/// </summary>
		protected override string GetTextValueInternal(ReferenceObject referenceObject)
		{
			return this[FieldKeys.Name].GetString();
		}

		public override string GetTestValue(string parameter)
		{
			return GetTextValue(null);
		}

		#region Constructors
		internal TextElementReferenceObject( NumberElementsReference reference ) : base( reference )
		{
		}
		#endregion Constructors
	}
}
