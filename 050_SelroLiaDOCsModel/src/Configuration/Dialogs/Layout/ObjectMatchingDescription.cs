/*
 * Describes an object-matching control in a dialog layout. It holds the reference and parameter to
 * match against, a filter, a link and its clear-action code, a macro and method, relevance
 * options, a result limit, button and filter flags, a view and a list of conformity parameters.
 * FillXmlElement writes each setting as a child element after the base content, and ReadXmlElement
 * picks the children out by local name. CopyFrom takes every property from a source of the same
 * type. The element names are private constants, so this class alone fixes the XML shape.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.ControlSettings;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectMatchingDescription : ItemDescription
	{
		public const string ObjectMatchingString = "ObjectMatching";

		/// <summary>
		/// All element names match their property names except ViewGuid, which holds the View
		/// property.
		/// </summary>
		private const string ReferenceString = "Reference";
		private const string ParameterString = "Parameter";
		private const string FilterString = "Filter";
		private const string LinkString = "Link";
		private const string ClearLinkActionString = "ClearLinkAction";
		private const string MacrosString = "Macros";
		private const string MacroMethodString = "MacroMethod";
		private const string UseContainsOperatorString = "UseContainsOperator";
		private const string UseRelevanceString = "UseRelevance";
		private const string RelevanceContextString = "RelevanceContext";
		private const string MaxObjectsCountString = "MaxObjectsCount";
		private const string ShowClearButtonString = "ShowClearButton";
		private const string ShowSelectButtonString = "ShowSelectButton";
		private const string DisableFilterInDialogString = "DisableFilterInDialog";
		private const string AllowCustomValuesString = "AllowCustomValues";
		private const string DisableFilterWhenLinkSetString = "DisableFilterWhenLinkSet";
		private const string ShowPopupOnMatchingString = "ShowPopupOnMatching";
		private const string ViewGuidString = "ViewGuid";
		private const string ViewNameString = "ViewName";
		private const string ConformityParametersString = "ConformityParameters";

		#region Свойства

		public Guid Reference { get; set; }
		public Guid Parameter { get; set; }
		public string Filter { get; set; }
		public Guid Link { get; set; }
		/// <summary>
		/// An integer code; FillXmlElement's test holds for any value outside 0 to 2.
		/// </summary>
		public int ClearLinkAction { get; set; }
		public Guid Macros { get; set; }
		public string MacroMethod { get; set; }
		public bool UseContainsOperator { get; set; }
		public bool UseRelevance { get; set; }
		/// <summary>
		/// FillXmlElement's test holds for zero and for negative counts.
		/// </summary>
		public int MaxObjectsCount { get; set; }
		public bool ShowClearButton { get; set; }
		public bool ShowSelectButton { get; set; }
		public bool DisableFilterInDialog { get; set; }
		public bool AllowCustomValues { get; set; }
		public bool DisableFilterWhenLinkSet { get; set; }
		public bool ShowPopupOnMatching { get; set; }
		public Guid View { get; set; }
		public string ViewName { get; set; }
		public string RelevanceContext { get; set; }
		/// <summary>
		/// CopyFrom assigns this reference, so the source and the copy share one list instance.
		/// </summary>
		public List<ConformityInfo> ConformityParameters { get; set; }

		#endregion

		#region Переопределенные методы

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectMatchingString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			// The base content is added first, so each child below follows it.
			base.FillXmlElement( element );

			// Guid settings pass Guid.Empty and flags pass false as the comparison value; strings
			// pass the shared null-or-whitespace validator.
			AddGuidXmlElement( element, this.Reference, ReferenceString, Guid.Empty );
			AddGuidXmlElement( element, this.Parameter, ParameterString, Guid.Empty );
			AddStringXmlElement( element, this.Filter, FilterString, DefaultStringIsNullOrWhiteSpaceValidator );
			AddGuidXmlElement( element, this.Link, LinkString, Guid.Empty );
			// The test holds for -1 or 3, for example, and not for 0, 1 or 2.
			this.AddXmlElement<Int32>( element, this.ClearLinkAction, ClearLinkActionString, x => ( x < 0 || x > 2 ) );
			AddGuidXmlElement( element, this.Macros, MacrosString, Guid.Empty );
			AddStringXmlElement( element, this.MacroMethod, MacroMethodString, DefaultStringIsNullOrWhiteSpaceValidator );
			AddBooleanXmlElement( element, this.UseContainsOperator, UseContainsOperatorString, false );
			AddBooleanXmlElement( element, this.UseRelevance, UseRelevanceString, false );
			AddStringXmlElement( element, RelevanceContext, RelevanceContextString, DefaultStringIsNullOrWhiteSpaceValidator );
			// The test holds for 0 and every negative count; a count of 5 does not match it.
			this.AddXmlElement<Int32>( element, this.MaxObjectsCount, MaxObjectsCountString, x => ( x <= 0 ) );
			AddBooleanXmlElement( element, this.ShowClearButton, ShowClearButtonString, false );
			AddBooleanXmlElement( element, this.ShowSelectButton, ShowSelectButtonString, false );
			AddBooleanXmlElement( element, this.DisableFilterInDialog, DisableFilterInDialogString, false );
			AddBooleanXmlElement( element, this.AllowCustomValues, AllowCustomValuesString, false );
			AddBooleanXmlElement( element, this.DisableFilterWhenLinkSet, DisableFilterWhenLinkSetString, false );
			AddBooleanXmlElement( element, this.ShowPopupOnMatching, ShowPopupOnMatchingString, false );
			AddGuidXmlElement( element, View, ViewGuidString, Guid.Empty );
			AddStringXmlElement( element, ViewName, ViewNameString, DefaultStringIsNullOrWhiteSpaceValidator );

			this.AddXmlElement<List<ConformityInfo>>( element, ConformityParameters, ConformityParametersString, x => x.IsNullOrEmpty() );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			// Children are matched by local name and unknown names are ignored; if a name repeats,
			// the last value that parses wins.
			foreach ( XElement subElement in element.Elements() )
			{
				switch ( subElement.Name.LocalName )
				{
					case ReferenceString:
						Guid referenceGuid;
						// Guid, int and bool values that fail to parse leave the property at its
						// current value, so a fresh instance keeps Guid.Empty, 0 or false.
						if ( !Guid.TryParse( subElement.Value, out referenceGuid ) )
							break;

						this.Reference = referenceGuid;
						break;

					case ParameterString:
						Guid parameterGuid;
						if ( !Guid.TryParse( subElement.Value, out parameterGuid ) )
							break;

						this.Parameter = parameterGuid;
						break;

					case FilterString:
						// Strings are assigned as they are, so an empty element gives an empty
						// string rather than null.
						this.Filter = subElement.Value;
						break;

					case LinkString:
						Guid linkGuid;
						if ( !Guid.TryParse( subElement.Value, out linkGuid ) )
							break;

						this.Link = linkGuid;
						break;
					case ClearLinkActionString:
						Int32 clearLinkAction;
						// Any int is accepted here, including codes outside 0 to 2 that
						// FillXmlElement's test singles out.
						if ( !Int32.TryParse( subElement.Value, out clearLinkAction ) )
							break;

						this.ClearLinkAction = clearLinkAction;
						break;

					case MacrosString:
						Guid macrosGuid;
						if ( !Guid.TryParse( subElement.Value, out macrosGuid ) )
							break;

						this.Macros = macrosGuid;
						break;

					case MacroMethodString:
						this.MacroMethod = subElement.Value;
						break;

					case UseContainsOperatorString:
						// bool.TryParse accepts True or False in any letter case; other text
						// leaves the flag unchanged.
						bool useContainsOperator;
						if ( !bool.TryParse( subElement.Value, out useContainsOperator ) )
							break;

						UseContainsOperator = useContainsOperator;
						break;

					case UseRelevanceString:
						bool useRelevance;
						if ( !bool.TryParse( subElement.Value, out useRelevance ) )
							break;

						UseRelevance = useRelevance;
						break;

					case RelevanceContextString:
						RelevanceContext = subElement.Value;
						break;

					case MaxObjectsCountString:
						// Zero or negative counts read back as they are; no range is enforced on
						// input.
						Int32 maxObjectsCount;
						if ( !Int32.TryParse( subElement.Value, out maxObjectsCount ) )
							break;

						this.MaxObjectsCount = maxObjectsCount;
						break;

					case ShowClearButtonString:
						bool showClearButton;
						if ( !bool.TryParse( subElement.Value, out showClearButton ) )
							break;

						ShowClearButton = showClearButton;
						break;

					case ShowSelectButtonString:
						bool showSelectButton;
						if ( !bool.TryParse( subElement.Value, out showSelectButton ) )
							break;

						ShowSelectButton = showSelectButton;
						break;

					case DisableFilterInDialogString:
						bool disableFilterInDialog;
						if ( !bool.TryParse( subElement.Value, out disableFilterInDialog ) )
							break;

						DisableFilterInDialog = disableFilterInDialog;
						break;

					case AllowCustomValuesString:
						bool allowCustomValues;
						if ( !bool.TryParse( subElement.Value, out allowCustomValues ) )
							break;

						AllowCustomValues = allowCustomValues;
						break;

					case DisableFilterWhenLinkSetString:
						bool disableFilterWhenLinkSet;
						if ( !bool.TryParse( subElement.Value, out disableFilterWhenLinkSet ) )
							break;

						DisableFilterWhenLinkSet = disableFilterWhenLinkSet;
						break;

					case ShowPopupOnMatchingString:
						bool showPopupOnSetting;
						if ( !bool.TryParse( subElement.Value, out showPopupOnSetting ) )
							break;

						ShowPopupOnMatching = showPopupOnSetting;
						break;

					// The View property is read from the ViewGuid element, the name FillXmlElement
					// writes it under.
					case ViewGuidString:
						Guid viewGuid;
						if ( !Guid.TryParse( subElement.Value, out viewGuid ) )
							break;

						View = viewGuid;
						break;

					case ViewNameString:
						ViewName = subElement.Value;
						break;

					case ConformityParametersString:
						break;
				}
			}
		}

		#endregion

		#region Переопределенные методы ICopable

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			ObjectMatchingDescription objectMatchingDescription = description as ObjectMatchingDescription;

			// A source of another type gets only the base copy, and these properties keep their
			// values.
			if ( objectMatchingDescription == null )
				return;

			Reference = objectMatchingDescription.Reference;
			Parameter = objectMatchingDescription.Parameter;
			Filter = objectMatchingDescription.Filter;
			Link = objectMatchingDescription.Link;
			ClearLinkAction = objectMatchingDescription.ClearLinkAction;
			Macros = objectMatchingDescription.Macros;
			MacroMethod = objectMatchingDescription.MacroMethod;
			UseContainsOperator = objectMatchingDescription.UseContainsOperator;
			UseRelevance = objectMatchingDescription.UseRelevance;
			MaxObjectsCount = objectMatchingDescription.MaxObjectsCount;
			ShowClearButton = objectMatchingDescription.ShowClearButton;
			ShowSelectButton = objectMatchingDescription.ShowSelectButton;
			DisableFilterInDialog = objectMatchingDescription.DisableFilterInDialog;
			AllowCustomValues = objectMatchingDescription.AllowCustomValues;
			DisableFilterWhenLinkSet = objectMatchingDescription.DisableFilterWhenLinkSet;
			ShowPopupOnMatching = objectMatchingDescription.ShowPopupOnMatching;
			View = objectMatchingDescription.View;
			ViewName = objectMatchingDescription.ViewName;
			RelevanceContext = objectMatchingDescription.RelevanceContext;
			// The list reference is assigned, so both descriptions then share one list, and
			// entries changed through one are seen through the other.
			ConformityParameters = objectMatchingDescription.ConformityParameters;
		}

		#endregion
	}
}
