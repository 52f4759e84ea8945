/*
 * A search term that matches reference objects against a nested Filter, with its comparison
 * operator fixed to IsOneOf. The nested filter is the term's value, must share its master group
 * with the owning group's filter, and is validated before any match. It serializes the nested
 * filter inside a Filter element. When sent to the server it becomes a subquery term built from
 * that filter, and it adds nothing to load options or configuration settings.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
	public class FilterTerm : Term
	{
		private Filter _filter;

		public FilterTerm() { base.Operator = ComparisonOperator.IsOneOf; }
		public FilterTerm(LogicalOperator logicalOperator) : base(logicalOperator) { base.Operator = ComparisonOperator.IsOneOf; }
		public FilterTerm(TermGroup owner) : base(owner) { base.Operator = ComparisonOperator.IsOneOf; }
		public FilterTerm(TermGroup owner, LogicalOperator logicalOperator) : base(owner, logicalOperator) { base.Operator = ComparisonOperator.IsOneOf; }

		/// <summary>
		/// Clones the nested filter so the copy and the source don't share one Filter instance.
		/// </summary>
		public FilterTerm(FilterTerm source, TermGroup owner = null) : base(source, owner)
		{
			if (source._filter != null)
			{
				_filter = source._filter.Clone();
			}
		}

		/// <summary>
		/// Names the parameter after the master group of the owning group's filter. Without an
		/// owner there is no name, and ValidateParameter fails as well.
		/// </summary>
		public override string ParameterName
		{
			get
			{
				if (Owner != null)
				{
					return Owner.Filter.MasterGroup.ToString();
				}
				return null;
			}
		}

		public new Filter Value
		{
			get
			{
				return (Filter)base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		protected override bool ValidateParameter()
		{
			return Owner != null;
		}

		protected override object GetValue()
		{
			return _filter;
		}

		protected override void SetValue(object value)
		{
			_filter = (Filter)value;
		}

		/// <summary>
		/// Every constructor sets the operator to IsOneOf, and it can't be changed afterwards;
		/// setting it throws.
		/// </summary>
		public override ComparisonOperator Operator
		{
			get
			{
				return base.Operator;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Only a reference object from the nested filter's master group can match, and the nested
		/// filter then decides. Validation runs with errors thrown, so an invalid term raises an
		/// exception here instead of returning false.
		/// </summary>
		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			if (obj == null || !(obj is SelroLia.DOCs.Model.References.ReferenceObject))
			{
				return false;
			}
			if (!IsValid(formulaContext, true))
			{
				return false;
			}
			SelroLia.DOCs.Model.References.ReferenceObject xobj = (SelroLia.DOCs.Model.References.ReferenceObject)obj;
			if (xobj.Reference.Id != _filter.MasterGroup.Id)
			{
				return false;
			}
			return _filter.Match(xobj, formulaContext);
		}

		public override void Clear()
		{
			base.Clear();
			_filter = null;
		}

		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			if (!base.IsValid(formulaContext, throwOnError))
			{
				return false;
			}
			if (_filter == null)
			{
				if (throwOnError)
				{
					throw new TermGroupItemNotValidException(Messages.NestedFilterIsNotSpecified, this);
				}
				return false;
			}
			// A nested filter over a master group other than the owning filter's master group is
			// rejected.
			if (_filter.MasterGroup != Owner.Filter.MasterGroup)
			{
				if (throwOnError)
				{
					throw new TermGroupItemNotValidException(
						String.Format(Messages.TermMasterGroupNotEqualFilterMasterGroupError, _filter),
						this);
				}
				return false;
			}
			// With throwOnError, the nested filter's Validate reports problems by exception;
			// otherwise its IsValid result is returned.
			if (throwOnError)
			{
				_filter.Validate(formulaContext);
				return true;
			}
			else
			{
				return _filter.IsValid(formulaContext);
			}
		}

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			// An empty term element carries no nested filter, so the term's current nested filter
			// is left unchanged.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}
			_filter = new Filter(reader.GetConnection());
			_filter.ReadXml(reader);
			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// Without a nested filter, no Filter element is written.
			if (_filter == null)
			{
				return;
			}
			writer.WriteStartElement("Filter");
			_filter.WriteXml(writer);
			writer.WriteEndElement();
		}

		public override string ToString()
		{
			return String.Format("{0} \"{1}\"", Operator, Value);
		}

		public override TermGroupItem Clone(TermGroup owner = null)
		{
			return new FilterTerm(this, owner);
		}

		internal override SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref DOCs.Model.References.ConfigurationSettings configurationSettings)
		{
			return new SelroLia.DOCs.Data.Search.SubqueryTerm()
			{
				Filter = _filter.ToLoadSettingsFilter(formulaContext)
			};
		}

		internal override void BuildLoadOptions(MacroContext formulaContext, ref Path.LoadOptions.LoadOptionsParameters loadOptions)
		{
			// Do nothing.
		}

		internal override void BuildConfigurationSettings(MacroContext formulaContext, ref SelroLia.DOCs.Model.References.ConfigurationSettings configurationSettings)
		{
			// Do nothing.
		}
	}
}
