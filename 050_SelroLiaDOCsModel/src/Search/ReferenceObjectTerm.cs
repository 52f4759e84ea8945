/*
 * Defines a search filter term that compares the item reached by a reference path with a value,
 * using a comparison operator. The stored value can be a literal, a list, a variable or
 * values-table column reference, another reference path or a formula. GetValue resolves references
 * through the owning filter, and GetValueForSearch checks the resolved value before use. The term
 * is validated against the filter's master group and against its sibling terms, read from and
 * written to XML, and matched locally against objects or turned into a server item. Paths whose
 * third item is a load-options item, or whose current item is a configuration parameter, produce
 * no server item and instead fill load options or configuration settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Configuration;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Search
{
	/// <summary>
	/// Задает условие для поиска: объект-ссылка должен иметь заданное значения параметра.
	/// </summary>
	public class ReferenceObjectTerm : Term
	{
		/// <summary>
		/// Operators allowed when the value is another ReferencePath, so that one parameter is
		/// compared with another. GetAvailableOperatorsCore returns this fixed list instead of the
		/// path item's own operators.
		/// </summary>
		private static readonly IReadOnlyCollection<ComparisonOperator> _supportedOperatorsForValueAsParameter = Array.AsReadOnly(new[]
			{
				ComparisonOperator.Equal, ComparisonOperator.NotEqual, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqual,
				ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqual, ComparisonOperator.ContainsSubstring, ComparisonOperator.NotContainSubstring,
				ComparisonOperator.StartsWithSubstring, ComparisonOperator.EndsWithSubstring,
			});

		/// <summary>
		/// Path from the master group to the compared item. While it is null, ValidateParameter
		/// fails and most conversions throw.
		/// </summary>
		private ReferencePath _path;
		/// <summary>
		/// Raw stored value, kept unresolved: a VariableRef, ColumnRef, ReferencePath,
		/// FormulaMacro, a list for value-list operators, or a literal.
		/// </summary>
		private object _value;
		/// <summary>
		/// Cache for the plugin matcher. The Tuple wrapper lets a null result, meaning no matcher
		/// was found, be cached too, so the assembly search runs only once.
		/// </summary>
		private static Tuple<IReferenceObjectMatcher> _matcher;

		public ReferenceObjectTerm()
		{
		}

		public ReferenceObjectTerm(LogicalOperator logicalOperator)
			: base(logicalOperator)
		{
		}

		/// <summary>
		/// A default path rooted at the filter's master group is set only when the owner has a
		/// filter with a master group; otherwise Path stays null.
		/// </summary>
		public ReferenceObjectTerm( TermGroup owner )
			: base( owner )
		{
			if( owner.Filter?.MasterGroup != null )
				Path = new ReferencePath( Owner.Filter.MasterGroup );
		}

		public ReferenceObjectTerm(TermGroup owner, LogicalOperator logicalOperator)
			: base(owner, logicalOperator)
		{
			if (owner.Filter?.MasterGroup != null)
				Path = new ReferencePath(Owner.Filter.MasterGroup);
		}

		/// <summary>
		/// The term has no owner, so anything that reads Owner.Filter needs an owner to be assigned
		/// later.
		/// </summary>
		public ReferenceObjectTerm( ParameterGroup masterGroup )
		{
			Path = new ReferencePath( masterGroup );
		}

		/// <summary>
		/// The path is cloned, so editing the copy's path leaves the source untouched. The value is
		/// cloned only when it implements ICloneable; otherwise both terms hold the same instance.
		/// </summary>
		public ReferenceObjectTerm( ReferenceObjectTerm source, TermGroup owner = null )
			: base( source, owner )
		{
			_path = source._path?.Clone();
			if( source._value is ICloneable valueAsCloneable )
				_value = valueAsCloneable.Clone();
			else
				_value = source._value;
		}

		public ReferencePath Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		/// <summary>
		/// Title of the parameter that participates in the search filter term.
		/// </summary>
		public override string ParameterName
		{
			get
			{
				// Null when no path is set.
				return Path?.ToString();
			}
		}

		/// <summary>
		/// Оператор сравнения, применяемый для задания условия для отбора записей в запросе.
		/// </summary>
		public override ComparisonOperator Operator
		{
			get
			{
				return base.Operator;
			}
			set
			{
				// Switching to an operator without a second operand drops the stored value, so
				// switching back to a binary operator starts with no value.
				if( value != null && !value.SupportsSecondOperand )
					_value = null;

				base.Operator = value;
			}
		}

		public override ReferenceObjectTerm AsReferenceObjectTerm
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Индикатор того, что значения ссылочного объекта, попавшие в поиск будут пропущены при получении из клиентского приложения.
		/// </summary>
		public override bool SkipUsingServerTermValue
		{
			get
			{
				// Requires Path to be set.
				return Path.CurrentItem.SkipUsingServerTermValue(Operator);
			}
		}

		/// <summary>
		/// Проверка ссылочного объекта на соответствие условию поиска компонента фильтра.
		/// </summary>
		/// <param name="obj">Ссылочный объект.</param>
		/// <param name="formulaContext">Контекст вычисления формулы.</param>
		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			// A null object never matches.
			if (obj == null)
				return false;

			// Objects that are not DesktopObject are handed to the plugin matcher; when no matcher
			// exists, the result is false.
			if (!(obj is DesktopObject))
				return GetMatcher()?.Match(this, obj, formulaContext) ?? false;

			// A ComplexHierarchyLink is matched through its child object, with the link passed on
			// so link parameters can be read. Any other DesktopObject must be a ReferenceObject,
			// or the cast throws.
			var link = obj as ComplexHierarchyLink;
			var robject = link == null ? (ReferenceObject)obj : link.ChildObject;
			// Without a caller context, formulas are evaluated in a context built around the
			// object being matched.
			if( formulaContext == null )
				formulaContext = new MacroContext( robject );

			// Validity is checked with throwOnError set, so the checks shown in IsValid throw
			// rather than return false. False here mostly means the object belongs to another
			// group.
			if (!IsValidCore(robject.Reference.ParameterGroup, link, formulaContext))
				return false;

			var termValue = GetValueForSearch(formulaContext);
			// A path value is read from the same object and link, so two parameters of one object
			// are compared. For example, for a path value P, the value of P on robject becomes the
			// right operand.
			if( termValue is ReferencePath termValuePath )
				termValue = robject.GetObjectValue(termValuePath, link)?.Value;

			// Matching starts at path item 0 and walks the path from the object.
			return Path[0].Match(0, robject, link, null, Operator, termValue);
		}

		protected override bool ValidateParameter()
		{
			return _path != null;
		}

		internal bool IsValidCore(ParameterGroup group, object link, MacroContext formulaContext)
		{
			// The validity check runs first, so an invalid term fails before any group test.
			return IsValid(formulaContext, true) && IsObjectForOurGroup(group, link);
		}

		private bool IsObjectForOurGroup(ParameterGroup group, object link)
		{
			// Same group by Id matches directly. Otherwise a match needs a hierarchy-table master
			// group, an object group with hierarchy, a link, and a hierarchy group Guid equal to
			// the master group's Guid.
			if (group.Id == Path.MasterGroup.Id)
				return true;
			if (!Path.MasterGroup.IsHierarchyTable)
				return false;
			if (!group.HasHierarchy)
				return false;
			if (link == null)
				return false;
			return group.HierarchyGroup.Guid == Path.MasterGroup.Guid;
		}

		public override void Clear()
		{
			// The path object is kept and cleared in place, the value is dropped, and then the
			// base state is reset.
			Path?.Clear();
			_value = null;
			base.Clear();
		}

		protected override object GetValue()
		{
			// A VariableRef or ColumnRef is looked up by name in the owner filter on every call,
			// and the result is null when there is no filter. Any other value is returned as
			// stored.
			if( _value is VariableRef variableRef )
				return Owner.Filter?.Variables.Find(variableRef.Name);

			if( _value is ColumnRef columnRef )
				return Owner.Filter?.ValuesTable?.Find(columnRef.Name);

			return _value;
		}

		protected override void SetValue( object value )
		{
			// Variables and columns are stored only by name. A later GetValue finds whatever the
			// filter holds under that name at that time.
			if( value is Variable variable )
				value = new VariableRef( variable.Name );
			else if( value is DynamicDataColumn column )
				value = new ColumnRef( column.Name );

			_value = value;
		}

		internal override object GetValueForSearch(MacroContext context)
		{
			// The base value is checked with throwOnError set, and the check's boolean result is
			// ignored, so an invalid value surfaces only as an exception. Operators without a
			// second operand skip the check. Custom-value operators check the value themselves;
			// otherwise the current path item checks it.
			var value = base.GetValueForSearch( context );

			if (Operator.SupportsSecondOperand)
				if (Operator is ISupportSecondOperatorCustomValue supportsSecondOperatorCustomValue)
				{
					supportsSecondOperatorCustomValue.IsValidTermValue(value, this, true);
				}
				else
				{
					Path.CurrentItem.IsValidTermValue(value, this, true);
				}

			return value;
		}

		protected override bool IsValid( MacroContext formulaContext, bool throwOnError )
		{
			// Checks run in this order: base, own path, then the value by its kind, then placement
			// among siblings.
			if( !base.IsValid( formulaContext, throwOnError ) )
				return false;

			if( !IsPathValid( throwOnError ) )
				return false;

			if( Operator.SupportsSecondOperand )
			{
				// The variable and column branches, and the ReferencePath branch, return directly,
				// so the placement rules below are not applied to those values.
				if( _value is VariableRef variableRef )
				{
					// The referenced variable must exist in the filter's variable list.
					if( !Owner.Filter.Variables.Contains( variableRef.Name ) )
					{
						if( throwOnError )
							throw new TermGroupItemNotValidException( String.Format( Strings.Messages.VariableIsNotContainedInFiltersVariablesList, variableRef ), this );

						return false;
					}

					return true;
				}
				else if( _value is ColumnRef columnRef )
				{
					// A column value needs a values table that contains the column, and it is
					// accepted only with an operator of type Equal.
					if( Owner.Filter.ValuesTable == null || !Owner.Filter.ValuesTable.ContainsColumn( columnRef.Name ) )
					{
						if( throwOnError )
							throw new TermGroupItemNotValidException( String.Format( Strings.Messages.ColumnIsNotContainedInFiltersTable, columnRef ), this );

						return false;
					}

					if( Operator.Type != ComparisonOperatorType.Equal )
					{
						if( throwOnError )
							throw new TermGroupItemNotValidException( String.Format( Strings.Messages.OperatorCannotBeAppliedToParameter, Operator, Path ), this );

						return false;
					}

					return true;
				}
				else if( _value is ReferencePath path )
				{
					// A path value is checked like the term's own path: it must be set, share the
					// filter's master group and be searchable. The operator check uses the fixed
					// list for path values.
					return IsPathValid( throwOnError, false, path );
				}
				else if( !(_value is FormulaMacro) )
				{
					if( Operator is ISupportSecondOperatorCustomValue supportsSecondOperatorCustomValue )
					{
						if( !supportsSecondOperatorCustomValue.IsValidTermValue( _value, this, throwOnError ) )
							return false;
					}
					else if( !Path.CurrentItem.IsValidTermValue( _value, this, throwOnError ) )
						return false;
				}
			}

			// Terms whose current item is root-only must stand in the root group without a logical
			// operator (the default And, which is not written to XML). The term before them must not be a reference term with a non-root-only
			// item.
			if( TermValidate.IsOnlyRootItem( Path.CurrentItem ) )
			{
				// Because && binds tighter than ||, this fails when the previous sibling is a
				// reference term with a non-root-only item, or when this term's operator is not
				// And, or when the owner is not the root group. For example, a first term with And
				// in the root group passes.
				var ruleIndex = Owner.IndexOf( this ) - 1;
				if( ruleIndex >= 0
					&& Owner[ruleIndex] is ReferenceObjectTerm objectTerm
					&& !TermValidate.IsOnlyRootItem( objectTerm )
					|| LogicalOperator != LogicalOperator.And
					|| !TermValidate.IsRootTerm( Owner )
					)
				{
					if( throwOnError )
						throw new TermGroupItemNotValidException( Strings.Messages.WrongFilterTermsWarning, this );

					return false;
				}
			}
			else if( Owner.OfType<ReferenceObjectTerm>().Any( TermValidate.IsOnlyRootItem ) )
			{
				// This fails when the previous sibling is a root-only reference term and this
				// term's operator is not And, or when the owner is not the root group. For
				// example, root group [RootOnly, X with Or] fails, while [RootOnly, X with And]
				// passes.
				var ruleIndex = Owner.IndexOf( this ) - 1;
				if( ruleIndex >= 0
					&& Owner[ruleIndex] is ReferenceObjectTerm objectTerm
					&& TermValidate.IsOnlyRootItem( objectTerm )
					&& LogicalOperator != LogicalOperator.And
					|| !TermValidate.IsRootTerm( Owner )
					)
				{
					if( throwOnError )
						throw new TermGroupItemNotValidException( Strings.Messages.WrongFilterTermsWarning, this );

					return false;
				}
			}

			return true;
		}

		private bool IsPathValid(bool throwOnError, bool useInstancePath = true, ReferencePath path = null)
		{
			// With useInstancePath true, the path argument is ignored and the term's own Path is
			// checked.
			var currentPath = useInstancePath ? Path : path;

			if( currentPath == null )
			{
				if( throwOnError )
					throw new TermGroupItemNotValidException( Strings.Messages.PathIsNotSet, this );

				return false;
			}

			// Requires Owner.Filter; the path must start at the filter's current master group.
			if( currentPath.MasterGroup != Owner.Filter.MasterGroup )
			{
				if( throwOnError )
					throw new TermGroupItemNotValidException( string.Format( Strings.Messages.TermMasterGroupNotEqualFilterMasterGroupError, currentPath ), this );

				return false;
			}

			if( currentPath.CurrentItem.SupportSearchType != SupportSearchTypes.Supported )
			{
				if( throwOnError )
					throw new TermGroupItemNotValidException( string.Format( Strings.Messages.ItemDoesNotSupportSearchError, currentPath ), this );

				return false;
			}

			// Operator availability is taken from the term's current Value, not from currentPath.
			// A path value therefore uses the fixed operator list.
			if( !GetAvailableOperators().Contains( Operator ) )
			{
				if( throwOnError )
					throw new TermGroupItemNotValidException( String.Format( Strings.Messages.OperatorCannotBeAppliedToParameter, Operator, currentPath ), this );

				return false;
			}

			return true;
		}

		protected override void ReadXml( XmlReader reader )
		{
			base.ReadXml( reader );

			// State is reset first, so nothing from an earlier read survives a failed parse.
			_path = null;
			_value = null;

			var pathAsString = reader.GetAttribute( "Path" );
			var valueList = false;
			// Captured before a possible operator substitution and refreshed at that point.
			var supportsSecondOperatorCustomValue = Operator as ISupportSecondOperatorCustomValue;

			var masterGroup = Owner.Filter.MasterGroup;

			// The path is parsed relative to the filter's master group. If there is no master
			// group, no path attribute, or the parse fails, both operator and path are cleared and
			// the term is left without a parameter.
			if( masterGroup != null && !String.IsNullOrEmpty( pathAsString ) && ReferencePath.TryParse( pathAsString, masterGroup, out _path ) )
			{
				if( Operator != null )
				{
					object value = null;

					var variableName = reader.GetAttribute( "Variable" );
					var columnName = reader.GetAttribute( "Column" );
					var valuePath = reader.GetAttribute( "Parameter" );

					// Attribute priority is Variable, then Column, then Parameter, then Value;
					// only the first non-empty one is used.
					if( !String.IsNullOrEmpty( variableName ) )
					{
						value = new VariableRef( variableName );
					}
					else if( !String.IsNullOrEmpty( columnName ) )
					{
						value = new ColumnRef( columnName );
					}
					else if( !String.IsNullOrEmpty( valuePath ) )
					{
						// The parse result is not checked; the out value is stored as it comes
						// back.
						ReferencePath.TryParse( valuePath, masterGroup, out var path );
						value = path;
					}
					else if( !( valueList = Operator.RequireValueList ) )
					{
						if( supportsSecondOperatorCustomValue == null )
						{
							// When the path item skips server values for this operator, the raw
							// attribute string is kept unparsed.
							value = Path.CurrentItem.SkipUsingServerTermValue( Operator )
								? reader.GetAttribute( "Value" )
								: Path.CurrentItem.ParseTermValue( reader.GetAttribute( "Value" ) );
						}
						else
							value = supportsSecondOperatorCustomValue.ParseTermValue( reader.GetAttribute( "Value" ) );
					}

					// For non-custom operators, the read operator is replaced by the instance of
					// the same type that GetAvailableOperatorsCore lists for this value, which is
					// what IsPathValid looks for. If no operator of that type is listed, Operator
					// becomes null and the value is discarded below.
					if( Operator.Type != ComparisonOperatorType.Custom && Path?.CurrentItem != null )
					{
						var actualOperator = GetAvailableOperatorsCore( value )
							.FirstOrDefault( op => op.Type == Operator.Type )
							;

						if( actualOperator != Operator )
						{
							Operator = actualOperator;
							supportsSecondOperatorCustomValue = Operator as ISupportSecondOperatorCustomValue;
						}
					}

					// The value is kept only when an operator exists and takes a second operand.
					if( Operator?.SupportsSecondOperand == true )
						_value = value;
				}
			}
			else
			{
				Operator = null;
				_path = null;
			}

			// Both flags are read even when the path failed to parse.
			AllQuantifier = reader.GetBoolAttribute( "AllQuantifier", false );
			CaseInsensitive = reader.GetNullableBoolAttribute( "CaseInsensitive" );

			// The empty-element flag must be read before ReadStartElement moves past the element.
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if( isEmptyElement )
				return;

			// A Formula child replaces any value taken from attributes. The Type attribute, an
			// assembly-qualified name, is instantiated only when it resolves to a FormulaMacro
			// subtype; otherwise a plain FormulaMacro is used.
			if( reader.IsStartElement( "Formula" ) )
			{
				FormulaMacro formula = null;
				var valueTypeName = reader.GetAttribute( "Type" );
				if( !String.IsNullOrEmpty( valueTypeName ) )
				{
					var valueType = Type.GetType( valueTypeName, false );
					if( valueType != null && typeof( FormulaMacro ).IsAssignableFrom( valueType ) )
						formula = (FormulaMacro)Activator.CreateInstance( valueType );
				}
				if( formula == null )
					formula = new FormulaMacro();

				formula.ReadXml( reader );

				_value = formula;
			}
			else if( reader.IsStartElement( "Values" ) )
			{
				// Values are parsed only for value-list operators and skipped otherwise. An empty
				// Values element leaves the value null. Reading stops at the first child that is
				// not named Value.
				if( valueList )
				{
					var valuesIsEmpty = reader.IsEmptyElement;
					reader.ReadStartElement( "Values" );

					if( !valuesIsEmpty )
					{
						var values = new List<object>();
						while( reader.IsStartElement( "Value" ) )
						{
							if( supportsSecondOperatorCustomValue == null )
								values.Add( Path.CurrentItem.ParseTermValue( reader.ReadElementContentAsString() ) );
							else
								values.Add( supportsSecondOperatorCustomValue.ParseTermValue( reader.ReadElementContentAsString() ) );
						}
						reader.ReadEndElement();

						_value = values;
					}
				}
				else
					reader.Skip();
			}

			// This closes the term element; it is reached only for non-empty elements.
			reader.ReadEndElement();
		}

		protected override void WriteXml( XmlWriter writer )
		{
			base.WriteXml( writer );

			// Without a path, only the base attributes are written.
			if( Path == null )
				return;

			var serializationMode = Owner.Filter.SerializationMode;
			writer.WriteAttributeString( "Path", Path.Serialize( serializationMode ) );
			writer.WriteStructAttribute( "AllQuantifier", AllQuantifier, false );
			writer.WriteStructAttribute( "CaseInsensitive", CaseInsensitive );

			// This mirrors ReadXml: a value is written only when the operator takes a second
			// operand and a value exists.
			if( Operator != null && Operator.SupportsSecondOperand && _value != null )
			{
				if( _value is FormulaMacro formula )
				{
					writer.WriteStartElement( "Formula" );
					var valueType = _value.GetType();
					// The Type attribute is written only for FormulaMacro subtypes; ReadXml uses
					// it to re-create the same type.
					if( valueType != typeof( FormulaMacro ) )
						writer.WriteAttributeString( "Type", valueType.AssemblyQualifiedName );
					( (IXmlSerializable)formula ).WriteXml( writer );
					writer.WriteEndElement();
				}
				else if( _value is VariableRef variableRef )
				{
					writer.WriteAttributeString( "Variable", variableRef.Name );
				}
				else if( _value is ColumnRef columnRef )
				{
					writer.WriteAttributeString( "Column", columnRef.Name );
				}
				else if( _value is ReferencePath valuePath )
				{
					writer.WriteAttributeString( "Parameter", valuePath.Serialize( serializationMode ) );
				}
				else
				{
					var supportsSecondOperatorCustomValue = Operator as ISupportSecondOperatorCustomValue;
					if( Operator.RequireValueList )
					{
						// With a value-list operator, a value that is not enumerable writes
						// nothing.
						if( _value is IEnumerable enumerable )
						{
							writer.WriteStartElement( "Values" );
							foreach( var item in enumerable )
							{
								if( supportsSecondOperatorCustomValue == null )
									writer.WriteElementString( "Value", Path.CurrentItem.SerializeTermValue( item, Owner.Filter.SerializationMode ) );
								else
									writer.WriteElementString( "Value", supportsSecondOperatorCustomValue.SerializeTermValue( item, Owner.Filter.SerializationMode ) );
							}
							writer.WriteEndElement();
						}
					}
					else
					{
						if( supportsSecondOperatorCustomValue == null )
							writer.WriteAttributeString( "Value", Path.CurrentItem.SerializeTermValue( _value, Owner.Filter.SerializationMode ) );
						else
							writer.WriteAttributeString( "Value", supportsSecondOperatorCustomValue.SerializeTermValue( _value, Owner.Filter.SerializationMode ) );
					}
				}
			}
		}

		public override TermGroupItem Clone(TermGroup owner)
		{
			// The copy constructor clones the path and, where possible, the value. The original
			// and the copy are then passed to the filter's ReplaceSearchRuleOwner.
			var item = new ReferenceObjectTerm( this, owner );

			owner?.Filter?.ReplaceSearchRuleOwner( this, item );

			return item;
		}

		internal override SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem( MacroContext formulaContext, ref ConfigurationSettings configurationSettings )
		{
			// Order matters: the nomenclature recursion check runs before either null-returning
			// branch.
			if( Path == null )
				throw new InvalidOperationException();

			ThrowIfMultipleRecursiveFilterInTerm( Path );

			var pathItem = Path.CurrentItem;
			// Load-options items are recognized only at index 2. Such terms return null here and
			// are applied by BuildLoadOptions instead.
			var loadOptionsPathItem = Path.Count >= 3 ? Path[2] : null;
			if( loadOptionsPathItem is LoadOptionsParameterPathItem
				|| loadOptionsPathItem is LoadOptionsRootObjectPathItem
				|| loadOptionsPathItem is LoadOptionsSortFieldPathItem
				)
			{
				return null;
			}

			// Configuration parameters fill configurationSettings, creating it if it is null, and
			// add no server item.
			if( pathItem is ConfigurationParameterPathItem configurationPathItem )
			{
				BuildConfigurationSettings( formulaContext, configurationPathItem, ref configurationSettings );
				return null;
			}

			return pathItem.ToTermGroupItem( this, formulaContext );
		}

		internal override void BuildLoadOptions( MacroContext formulaContext, ref LoadOptionsParameters loadOptions )
		{
			if( Path == null )
				throw new InvalidOperationException( Strings.Messages.PathIsNotSet );

			// As in ToServerItem, only the item at index 2 is inspected; other terms leave
			// loadOptions untouched.
			var loadOptionsPathItem = Path.Count >= 3 ? Path[2] : null;
			if( loadOptionsPathItem is LoadOptionsParameterPathItem
				|| loadOptionsPathItem is LoadOptionsRootObjectPathItem
				|| loadOptionsPathItem is LoadOptionsSortFieldPathItem
				)
			{
				BuildLoadOptions( formulaContext, loadOptionsPathItem, ref loadOptions );
			}
		}

		private void BuildLoadOptions( MacroContext formulaContext, PathItem pathItem, ref LoadOptionsParameters loadOptions )
		{
			// Load options are created lazily from the reference info of the path item's master
			// group.
			if( loadOptions == null )
				loadOptions = new LoadOptionsParameters( pathItem.Path.MasterGroup.ReferenceInfo );

			var value = GetValueForSearch( formulaContext );

			if( pathItem is LoadOptionsRootObjectPathItem rootObjectPathItem )
			{
				// A new path is rooted at the item's group, and each item from index 3 on is
				// re-found under the new path's current item. For example, [G, A, RootObject, P,
				// Q] becomes [Group, P', Q'], and the new term tests that path with Equal against
				// this term's value.
				var rootObjectPath = new ReferencePath( rootObjectPathItem.Group );
				for( var i = 3; i < Path.Count; i++ )
					rootObjectPath.Add( Path[i].FindCopyInParent( rootObjectPath.CurrentItem ) );

				var rootObjectTerm = new ReferenceObjectTerm
				{
					Path = rootObjectPath,
					Operator = ComparisonOperator.Equal,
					Value = value,
				};
				loadOptions.AddRootObjectTerm( rootObjectTerm );
			}
			else if( pathItem is LoadOptionsSortFieldPathItem sortFieldPathItem )
			{
				var sortField = ( sortFieldPathItem.Path.CurrentItem as ParameterPathItem )?.Parameter;
				// Greater-than operators give descending order; every other operator gives
				// ascending order.
				var sortOrder = Operator == ComparisonOperator.GreaterThan || Operator == ComparisonOperator.GreaterThanOrEqual
					? SortOrder.Descending
					: SortOrder.Ascending
					;
				loadOptions.AddSortField( sortField, sortOrder );
			}
			else if( pathItem is LoadOptionsParameterPathItem loadOptionsParameterItem )
			{
				switch( loadOptionsParameterItem.Parameter )
				{
					case LoadOptionsParameter.Offset:
						// Unboxing requires the value to be exactly a boxed Int32 here, or a
						// boolean for OnlyChildrenObjects; other types throw.
						loadOptions.Offset = (int)value;
						break;
					case LoadOptionsParameter.Count:
						loadOptions.Count = (int)value;
						break;
					case LoadOptionsParameter.OnlyChildrenObjects:
						loadOptions.OnlyChildrenObjects = (bool)value;
						break;
				}
			}
		}

		internal override void BuildConfigurationSettings( MacroContext formulaContext, ref ConfigurationSettings configurationSettings )
		{
			if( Path == null )
				throw new InvalidOperationException( Strings.Messages.PathIsNotSet );

			// Only configuration parameter items contribute; other paths leave the settings
			// untouched.
			if( Path.CurrentItem is ConfigurationParameterPathItem pathItem )
				BuildConfigurationSettings( formulaContext, pathItem, ref configurationSettings );
		}

		private void BuildConfigurationSettings( MacroContext formulaContext, ConfigurationParameterPathItem pathItem, ref ConfigurationSettings configurationSettings )
		{
			// Settings are created with defaults on first use: today's date, the base structure
			// type and the main design context.
			if( configurationSettings == null )
				configurationSettings = CreateConfigurationSettings();

			var value = GetValueForSearch( formulaContext );

			switch( pathItem.Parameter )
			{
				case ConfigurationParameter.Product:
					{
						// The product filter is turned on only when the value resolves to a
						// product; otherwise the settings stay as they were.
						var product = Find<ProductsClassifierReferenceObject>( pathItem, SystemParameterGroups.ProductsClassifier, value );
						if( product != null )
						{
							configurationSettings.ApplyProductFilter = true;
							configurationSettings.Product = product;
						}
					}
					break;
				case ConfigurationParameter.Date:
					// A date equal to the local current date, or the localized "today" text,
					// selects today. Any other date is applied explicitly, and any other value
					// turns date filtering off.
					if( value is DateTime valueAsDateTime )
					{
						if( valueAsDateTime.Date == DateTime.Now.Date )
							configurationSettings.SetToday();
						else
						{
							configurationSettings.ApplyDate = true;
							configurationSettings.Date = value;
						}
					}
					else if( value is String valueAsString && valueAsString == Strings.Texts.TodayText )
						configurationSettings.SetToday();
					else
						configurationSettings.ApplyDate = false;
					break;
				case ConfigurationParameter.DesignContext:
					{
						var designContext = Find<DesignContextObject>( pathItem, SystemParameterGroups.DesignContexts, value );
						if( designContext != null )
						{
							configurationSettings.ApplyDesignContext = true;
							configurationSettings.DesignContext = designContext;
						}
					}
					break;
				case ConfigurationParameter.Structures:
					{
						// When the value does not resolve, the active structure falls back to the
						// base structure type.
						configurationSettings.ActiveStructure = Find<SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject>( pathItem, SystemParameterGroups.StructureTypes, value );
						if( configurationSettings.ActiveStructure == null )
							configurationSettings.ActiveStructure = Path.MasterGroup.Connection.References.StructureTypes.BaseStructureType;
					}
					break;
				case ConfigurationParameter.Terms:
					{
						// Each saved search query found becomes a FilterData entry in the revision
						// selection terms. An empty result leaves the settings unchanged.
						var rules = FindMany<ReferenceFilterObject>( pathItem, SystemParameterGroups.SearchQueries, value );
						if( rules.Any() )
						{
							configurationSettings.ApplyTerms = true;
							var filterdata = new FilterDataCollection();
							foreach( var rule in rules )
								filterdata.Add( new FilterData( rule ) );
							configurationSettings.SelectRevisionsTerms = filterdata;
						}
					}
					break;
				case ConfigurationParameter.Categories:
					{
						var categories = FindMany<SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReferenceObject>( pathItem, SelroLia.DOCs.References.Nomenclature.Categories.CategoriesReference.ReferenceId, value );
						if( categories.Any() )
						{
							configurationSettings.ApplyCategoriesFilter = true;
							// Found categories replace the existing product category list rather
							// than being added to it.
							configurationSettings.Categories.ProductCategories.Clear();
							foreach( var category in categories )
								configurationSettings.Categories.ProductCategories.Add( category );
						}
					}
					break;
			}
		}

		private ConfigurationSettings CreateConfigurationSettings()
		{
			var connection = Path.MasterGroup.Connection;
			var configurationSettings = new ConfigurationSettings( connection );
			configurationSettings.SetToday();
			configurationSettings.ActiveStructure = connection.References.StructureTypes.BaseStructureType;
			configurationSettings.ApplyDesignContext = true;
			configurationSettings.DesignContext = connection.References.DesignContexts.MainContext;

			return configurationSettings;
		}

		/// <summary>
		/// Accepts the object itself, an Int32 id, a Guid, or a string that is tried as a Guid
		/// first and otherwise looked up as a string. A result of another type yields null.
		/// </summary>
		private static T Find<T>( ConfigurationParameterPathItem pathItem, Guid referenceGuid, object value )
			where T : ReferenceObject
		{
			if( value == null )
				return null;

			if( value is T valueAsReferenceObject )
				return valueAsReferenceObject;

			// The reference is located in the catalog by Guid; if it is unknown, null is returned.
			var reference = pathItem.Path.MasterGroup.Connection.ReferenceCatalog.Find( referenceGuid )?.CreateReference();
			if( reference == null )
				return null;

			if( value is Int32 valueAsInt32 )
				return reference.Find( valueAsInt32 ) as T;
			if( value is Guid valueAsGuid )
				return reference.Find( valueAsGuid ) as T;
			if( value is String valueAsString )
			{
				if( Guid.TryParse( valueAsString, out var parsedGuid ) )
					return reference.Find( parsedGuid ) as T;

				return reference.Find( valueAsString ) as T;
			}

			return null;
		}

		/// <summary>
		/// Works like Find but also accepts collections, and never returns null. An
		/// IEnumerable&lt;T&gt; value is returned as given, and found objects of another type are
		/// dropped silently.
		/// </summary>
		private static IEnumerable<T> FindMany<T>( ConfigurationParameterPathItem pathItem, Guid referenceGuid, object value )
			where T : ReferenceObject
		{
			if( value == null )
				return Array.Empty<T>();

			if( value is T valueAsReferenceObject )
				return new[] { valueAsReferenceObject };

			if( value is IEnumerable<T> valueAsReferenceObjects )
				return valueAsReferenceObjects;

			var reference = pathItem.Path.MasterGroup.Connection.ReferenceCatalog.Find( referenceGuid )?.CreateReference();
			if( reference == null )
				return Array.Empty<T>();

			if( value is Int32 valueAsInt32 )
				return reference.Find( valueAsInt32 ) is T found ? new T[] { found } : Array.Empty<T>();
			if( value is IEnumerable<Int32> valuesAsInt32 )
			{
				var result = new List<T>();
				result.AddRange( reference.Find( valuesAsInt32.TakeCollection() ).OfType<T>() );
				return result;
			}
			if( value is Guid valueAsGuid )
				return reference.Find( valueAsGuid ) is T found ? new T[] { found } : Array.Empty<T>();
			if( value is IEnumerable<Guid> valuesAsGuid )
			{
				var result = new List<T>();
				result.AddRange( reference.Find( valuesAsGuid.TakeCollection() ).OfType<T>() );
				return result;
			}
			if( value is String valueAsString )
				return FindManyCore( valueAsString.Split( ',' ).Select( s => s.Trim() ).Where( s => s.Length > 0 ).ToList() );
			if( value is IEnumerable<String> valuesAsString )
				return FindManyCore( valuesAsString );

			return Array.Empty<T>();

			// Each string is tried as a Guid first and otherwise looked up as a name, so one list
			// can mix both forms.
			IEnumerable<T> FindManyCore( IEnumerable<String> strs )
			{
				var result = new List<T>();
				foreach( var str in strs )
					if( Guid.TryParse( str, out var parsedGuid ) )
					{
						if( reference.Find( parsedGuid ) is T found )
							result.Add( found );
					}
					else
					{
						if( reference.Find( str ) is T found )
							result.Add( found );
					}

				return result;
			}
		}

		private static void ThrowIfMultipleRecursiveFilterInTerm( ReferencePath path )
		{
			// The check applies only to paths that start at the nomenclature group.
			if( !( path[0] is GroupPathItem groupPathItem )
				|| groupPathItem.Group.Guid != SystemParameterGroups.Nomenclature
				)
			{
				return;
			}

			var hasRecurive = false;
			// The method throws on the second AllChildObjects or AllParentObjects item. For
			// example, a path with one of each throws, while a path with a single one passes.
			for( var index = 0; index < path.Count; index++ )
			{
				var item = path[index];
				if( item is AllChildObjectsPathItem || item is AllParentObjectsPathItem )
				{
					if( hasRecurive )
						throw new InvalidOperationException( Strings.Messages.ErrorMultipleRecursiveFilterTermIsUnsupported );

					hasRecurive = true;
				}
			}
		}

		internal override SearchTerm CreateSearchTerm()
		{
			if( Path == null )
				throw new InvalidOperationException( "Path" );

			// Only the field and flags are filled here; the operator and value are not set by this
			// method.
			var term = new SearchTerm
			{
				Not = Not,
				AllQuantifier = AllQuantifier,
				First = Path.CreateSearchField(),
				CaseInsensitive = CaseInsensitive,
			};

			return term;
		}

		internal override Type GetServerTermValueType( Object sourceValue )
		{
			var pathItem = Path?.CurrentItem;

			if( pathItem is ParameterPathItem parameterPathItem )
			{
				var parameter = parameterPathItem.Parameter;
				// The listed system parameters are sent as Int32 values. Other parameters use the
				// language type of their parameter type.
				switch( parameter.SystemType )
				{
					case SystemParameterType.ClientView:
					case SystemParameterType.Author:
					case SystemParameterType.Editor:
					case SystemParameterType.Class:
					case SystemParameterType.Stage:
					case SystemParameterType.Owner:
					case SystemParameterType.OnBehalfOf:
					case SystemParameterType.CredentialId:
					case SystemParameterType.MasterServer:
						return typeof( Int32 );
					default:
						return parameter.Type.LanguageType;
				}
			}
			else if( pathItem is LinkPathItem linkItem )
			{
				// Links to any reference are sent as strings; other links fall through to the base
				// type.
				if( linkItem.Group?.IsAnyReferenceLink == true )
					return typeof( String );
			}
			else if( pathItem is ObjectStageParameterPathItem objectStageParameterPathItem )
			{
				switch( objectStageParameterPathItem.Parameter )
				{
					case ObjectStageParameter.Stage:
					case ObjectStageParameter.User:
						return typeof( Int32 );
					case ObjectStageParameter.StartDate:
					case ObjectStageParameter.EndDate:
						return typeof( DateTime );
					case ObjectStageParameter.IsActual:
						return typeof( Boolean );
				}
			}

			return base.GetServerTermValueType( sourceValue );
		}

		internal override object GetServerTermValue( Object value )
		{
			if( Path == null )
				throw new InvalidOperationException( "Path" );

			// Conversion is delegated entirely to the current path item.
			return Path.CurrentItem.GetServerTermValue( value );
		}

		internal override void GetParameters( DomainObjectCollection<ParameterInfo>.CreationHelper parameters )
		{
			// Only parameter items contribute a parameter; other item types add nothing.
			if( Path?.CurrentItem.Type == PathItemType.Parameter )
				parameters.Add( ( (ParameterPathItem)Path.CurrentItem ).Parameter );
		}

		/// <summary>
		/// Заменяет имя переменной значениями параметров.
		/// </summary>
		public override void ReplaceVariablesByValues()
		{
			// The reference is replaced by the variable's current value. A missing variable or
			// filter leaves the value null.
			if( _value is VariableRef variableRef )
			{
				var variable = Owner?.Filter?.Variables.Find( variableRef.Name );

				_value = variable?.Value;
			}
		}

		internal override void ReplaceVariableByValue(string variableName)
		{
			// Only a reference to the named variable is replaced; other values are kept.
			if( _value is VariableRef variableRef && variableRef.Name == variableName )
			{
				var variable = Owner?.Filter?.Variables.Find( variableRef.Name );

				_value = variable?.Value;
			}
		}

		private static IReferenceObjectMatcher GetMatcher()
		{
			if( _matcher == null )
			{
				// On the first call, the additional entity assemblies are searched for an
				// IReferenceObjectMatcher implementation, which is created through its
				// parameterless constructor.
				var loader = new AssemblyLoader( AdditionalAssemblies.Entities );
				var type = loader.GetInterfaceInAssembly<IReferenceObjectMatcher>( false );

				_matcher = new Tuple<IReferenceObjectMatcher>( type == null
					? null
					: Activator.CreateInstance( type ) as IReferenceObjectMatcher
					);
			}

			return _matcher.Item1;
		}

		/// <summary>
		/// Возвращает допустимые операторы сравнения.
		/// </summary>
		public IReadOnlyCollection<ComparisonOperator> GetAvailableOperators()
		{
			// The result depends on the current Value: a path value gives the fixed list.
			return GetAvailableOperatorsCore( Value );
		}

		internal IReadOnlyCollection<ComparisonOperator> GetAvailableOperatorsCore( object value )
		{
			if( value is ReferencePath )
				return _supportedOperatorsForValueAsParameter;

			// Requires Path to be set; otherwise the current path item supplies its operators.
			return Path.CurrentItem.Operators;
		}
	}
}
