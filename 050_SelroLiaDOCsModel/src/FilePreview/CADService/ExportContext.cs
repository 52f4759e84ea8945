/*
 * Carries export settings (target path, page selection and named parameters) as a data contract.
 * Parameters are stored as DynamicData and read or written through the string indexer. Pages
 * starts as an empty list, and Parameters is created on the first indexer write.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;

	[DataContract]
	public class ExportContext
	{
		public ExportContext(string path)
		{
			Path = path;
			Pages = new List<int>();
		}

		/// <summary>
		/// EmitDefaultValue false leaves null strings and collections, a Page of 0 and an
		/// IsRepresentation of false out of serialized output.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Path { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Page { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual List<int> Pages { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Dictionary<string, DynamicData> Parameters { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual bool IsRepresentation { get; set; }

		public dynamic this[string key]
		{
			// Returns null when there are no parameters, when the key is absent or when the stored
			// data is null.
			get
			{
				if (Parameters.IsNullOrEmpty())
				{
					return null;
				}

				DynamicData data;
				if (Parameters.TryGetValue(key, out data) == false)
				{
					return null;
				}

				return data?.GetWrappedValue();
			}
			set
			{
				Parameters ??= new Dictionary<string, DynamicData>();
				Parameters[key] = DynamicData.Create((dynamic)value);
			}
		}

		public bool ContainsParameter(string key) => Parameters?.ContainsKey(key) ?? false;

		public IEnumerable<(string Key, object Value)> GetParametersEnumerator()
		{
			if (Parameters == null)
			{
				yield break;
			}

			foreach (var parameter in Parameters)
			{
				yield return (parameter.Key, parameter.Value?.GetWrappedValue());
			}
		}
	}
}
