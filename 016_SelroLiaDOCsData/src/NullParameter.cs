/*
 * Parameter with no value whose text element is named "Null"; converting it gives a plain
 * Parameter with the same id and a null value.
 */
namespace SelroLia.DOCs.Data
{
	public class NullParameter : Parameter
	{
        public NullParameter() : base()
        {
        }

        public NullParameter(int parameterId)
              : base(parameterId, null)
        {
        }

		internal override Parameter ToNonSerializableParameter()
		{
			return new Parameter(ParameterId, null);
		}

		protected override string GetElementName()
		{
			return "Null";
		}
	}
}
