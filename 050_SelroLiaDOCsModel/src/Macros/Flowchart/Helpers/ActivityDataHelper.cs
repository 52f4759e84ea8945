/*
 * Reads workflow variables inside an activity context and turns them into model objects: accessor
 * wrappers, reference objects, hierarchy links and the parameter values on them. Every lookup
 * starts at GetVariableValue, which resolves the variable through VariableInfo. Typed wrappers
 * then cast or filter that result, so a value of the wrong type becomes null or an empty array.
 * Parameter reads go through TakeParameterValue, which either evaluates an expression or builds a
 * ReferencePath from a serialized parameter description, and can mark the owning accessor as
 * changing. Optional reference filters match an object by reference GUID or by name.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
	public static class ActivityDataHelper
	{

		#region Parameter

		/// <summary>
		/// Returns null when the variable holds neither a single ObjectAccessor nor a
		/// HierarchyLinkAccessor, so a collection-valued variable yields null here, unlike
		/// GetParameterValues.
		/// </summary>
		public static ParameterObjectValue GetParameterValue( this ActivityContext context, InArgument<string> variable, InArgument<string> parameter,
			bool autoChanging = false, bool throwOnError = true )
		{
			var value = GetVariableValue( context, variable );

			if ( value is ObjectAccessor objectAccessor )
				return TakeParameterValue( context, objectAccessor, parameter, autoChanging, throwOnError );

			if ( value is HierarchyLinkAccessor hierarchyLinkAccessor )
				return TakeParameterValue( context, hierarchyLinkAccessor, parameter, autoChanging, throwOnError );

			return null;
		}

		/// <summary>
		/// Accepts a single accessor or an enumerable of either accessor type, and skips entries
		/// whose parameter is not found when throwOnError is false; any other variable content
		/// gives an empty array, never null.
		/// </summary>
		public static ParameterObjectValue[] GetParameterValues( this ActivityContext context, InArgument<string> variable, InArgument<string> parameter,
			bool autoChanging = false, bool throwOnError = true )
		{
			var value = GetVariableValue( context, variable );

			var values = new List<ParameterObjectValue>();

			if ( value is ObjectAccessor objectAccessor )
			{

				var paramValue = TakeParameterValue( context, objectAccessor, parameter, autoChanging, throwOnError );
				if ( paramValue != null )
					values.Add( paramValue );
			}
			else if ( value is IEnumerable<ObjectAccessor> objectAccessors )
			{
				foreach ( var obj in objectAccessors )
				{

					var paramValue = TakeParameterValue( context, obj, parameter, autoChanging, throwOnError );
					if ( paramValue != null )
						values.Add( paramValue );
				}
			}
			else if ( value is HierarchyLinkAccessor hierarchyLinkAccessor )
			{
				var paramValue = TakeParameterValue( context, hierarchyLinkAccessor, parameter, autoChanging, throwOnError );
				if ( paramValue != null )
					values.Add( paramValue );
			}
			else if ( value is IEnumerable<HierarchyLinkAccessor> hierarchyLinkAccessors )
			{
				foreach ( var obj in hierarchyLinkAccessors )
				{
					var paramValue = TakeParameterValue( context, obj, parameter, autoChanging, throwOnError );
					if ( paramValue != null )
						values.Add( paramValue );
				}
			}

			return values.ToArray();
		}


		/// <summary>
		/// Resolves one parameter against either a reference object or a hierarchy link. Expression
		/// strings are evaluated directly through GetObjectValue. Any other string is deserialized
		/// into a parameter info plus its group, which selects the root of a ReferencePath.
		/// </summary>
		private static ParameterObjectValue TakeParameterValue( ActivityContext context, object value, InArgument<string> parameter,
			bool autoChanging, bool throwOnError )
		{
			if ( !( value is ObjectAccessor ) && !( value is HierarchyLinkAccessor ) )
				return null;

			var objectReferenceAccessor = value as ObjectAccessor;
			var hierarchyLinkAccessor = value as HierarchyLinkAccessor;

			ReferenceObject referenceObject = objectReferenceAccessor == null ? null : objectReferenceAccessor.Object;
			ComplexHierarchyLink hierarchyLink = hierarchyLinkAccessor == null ? null : hierarchyLinkAccessor.HierarchyLink;

			if ( referenceObject == null && hierarchyLink == null )
				throw new InvalidOperationException( "referenceObject and hierarchyLink are null" );

			// True for an object accessor and false for a hierarchy link accessor; every later
			// branch picks its target and its accessor by this flag.
			bool isReference = hierarchyLink == null && referenceObject != null;


			var info = ( isReference ? referenceObject.Reference : hierarchyLink.Reference ).ParameterGroup.ReferenceInfo;

			string parameterString = parameter.Get( context );

			ObjectValue objectValue;

			if ( ExpressionHelper.IsParameterExpression( parameterString ) )
			{
				if ( isReference )
				{
					objectValue = referenceObject.GetObjectValue( parameterString, false );
				}
				else
				{
					// Hierarchy link parameters are read through the child object, so the
					// expression is prefixed with the bracketed Texts.HierarchyLinks group and a
					// dot before evaluation.
					string parameterStr = "[" + Texts.HierarchyLinks + "]." + parameterString;

					objectValue = hierarchyLink.ChildObject.GetObjectValue( parameterStr, hierarchyLink, false );
				}
			}
			else
			{
				var parameterInfo = ParameterInfoExtensions.DeSerialize( context.GetConnection(), parameterString, out ParameterGroupInfo groupInfo );

				ReferencePath path;

				try
				{
					// Reference groups start from the reference info. A class group on an object
					// whose class owner is a one-to-many table starts from that owner table.
					// Hierarchy groups add the description's hierarchy group. Anything else,
					// including a class group on a hierarchy link, throws NotSupportedException.
					if ( groupInfo.IsReferenceInfo )
					{
						path = new ReferencePath( info );
					}
					else if ( groupInfo.IsClass && isReference )
					{
						if ( referenceObject.Class.Classes.Owner.IsTableOneToMany )
							path = new ReferencePath( referenceObject.Class.Classes.Owner );
						else
							path = new ReferencePath( info );
					}
					else if ( groupInfo.IsHierarchy )
					{
						path = new ReferencePath( info );
						path.AddGroup( info.Description.HierarchyGroup );
					}
					else
					{
						throw new NotSupportedException();
					}

					path.AddParameter( parameterInfo );
				}
				catch
				{
					if ( throwOnError )
						throw;
					
					return null;
				}

				if ( isReference )
				{
					objectValue = referenceObject.GetObjectValue( path, false );
				}
				else
				{
					objectValue = hierarchyLink.ChildObject.GetObjectValue( path, hierarchyLink, false );
				}
			}

			// A value that is not a ParameterObjectValue, or one with no Parameter, counts as not
			// found.
			if (!( objectValue is ParameterObjectValue parameterObjectValue ) || parameterObjectValue.Parameter == null )
			{
				if ( throwOnError )
					throw new Parameters.ParameterNotFoundException( parameterString );

				return null;
			}
			else
			{
				// Raised only when a parameter was found and autoChanging is set, on whichever
				// accessor supplied the value.
				if ( autoChanging )
				{
					if ( isReference )
						objectReferenceAccessor.OnChanging();
					else
						hierarchyLinkAccessor.OnChanging();
				}

				return parameterObjectValue;
			}
		}

		#endregion

		#region Variable

		/// <summary>
		/// If VariableInfo.Create gives null, this throws ArgumentNullException, or returns null
		/// when throwOnError is false.
		/// </summary>
		public static object GetVariableValue( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			var variableInfo = VariableInfo.Create( variable, context );
			if ( variableInfo == null )
			{
				if ( throwOnError )
					throw new ArgumentNullException( nameof( variableInfo ) );

				return null;
			}

			return variableInfo.GetAccessorValue( context );
		}

		public static ObjectAccessor GetObjectAccessorValue( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			return GetVariableValue( context, variable, throwOnError ) as ObjectAccessor;
		}

		/// <summary>
		/// A single accessor becomes a one-element array, an enumerable has its null entries
		/// dropped, and anything else, including null, gives an empty array.
		/// </summary>
		public static ObjectAccessor[] GetObjectAccessorValues( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			var objects = GetVariableValue( context, variable, throwOnError );

			if ( objects is ObjectAccessor obj )
				return new[] { obj };

			if ( objects is IEnumerable<ObjectAccessor> objEnumerable )
				return objEnumerable.Where( obj => obj != null ).ToArray();

			return Array.Empty<ObjectAccessor>();
		}

		/// <summary>
		/// An object of a different reference yields null rather than an error; a blank filter
		/// disables the check.
		/// </summary>
		public static ObjectAccessor GetObjectAccessorValue( this ActivityContext context, InArgument<string> variable, InArgument<string> reference, bool throwOnError = true )
		{
			var objAccessor = GetObjectAccessorValue( context, variable, throwOnError );
			if ( objAccessor == null )
				return null;

			string referenceString = GetReference( context, reference );

			if ( !IsObjectMatchesReference( objAccessor.Object, referenceString ) )
				return null;

			return objAccessor;
		}

		public static ObjectAccessor[] GetObjectAccessorValues( this ActivityContext context, InArgument<string> variable, InArgument<string> reference, bool throwOnError = true )
		{
			var objAccessors = GetObjectAccessorValues( context, variable, throwOnError );
			// Returning early skips reading the reference argument when there is nothing to
			// filter.
			if ( objAccessors.Length == 0 )
				return objAccessors;

			string referenceString = GetReference( context, reference );

			return objAccessors.Where(obj => IsObjectMatchesReference(obj.Object, referenceString) ).ToArray();
		}

		public static ReferenceObject GetReferenceObjectValue( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			return GetObjectAccessorValue( context, variable, throwOnError )?.Object;
		}

		public static ReferenceObject[] GetReferenceObjectValues( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			return GetObjectAccessorValues( context, variable, throwOnError )
				.Select( obj => obj.Object ).ToArray();
		}

		public static ReferenceObject GetReferenceObjectValue( this ActivityContext context, InArgument<string> variable, InArgument<string> reference, bool throwOnError = true )
		{
			return GetObjectAccessorValue( context, variable, reference, throwOnError )?.Object;
		}

		public static ReferenceObject[] GetReferenceObjectValues( this ActivityContext context, InArgument<string> variable, InArgument<string> reference, bool throwOnError = true )
		{
			return GetObjectAccessorValues( context, variable, reference, throwOnError )
				.Select( obj => obj.Object ).ToArray();
		}


		private static string GetReference( ActivityContext context, InArgument<string> reference )
		{
			// The reference argument itself may be null; blank or whitespace text is normalized to
			// null, which means no filter.
			var referenceString = reference?.Get( context );
			return string.IsNullOrWhiteSpace( referenceString ) ? null : referenceString;
		}

		private static bool IsObjectMatchesReference( ReferenceObject referenceObject, string referenceString )
		{
			if ( referenceString == null )
				return true;

			// A filter that parses as a GUID is compared with the reference info's Guid; any other
			// text must equal the reference name exactly, using case-sensitive string equality.
			if ( Guid.TryParse( referenceString, out var guid ) )
				return referenceObject.Reference.ParameterGroup.ReferenceGroup.ReferenceInfo.Guid == guid;
			else
				return referenceObject.Reference.Name == referenceString;
		}

		#endregion


		public static HierarchyLinkAccessor GetHierarchyLinkAccessorValue( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			return GetVariableValue( context, variable, throwOnError ) as HierarchyLinkAccessor;
		}

		public static ComplexHierarchyLink GetComplexHierarchyLinkValue( this ActivityContext context, InArgument<string> variable, bool throwOnError = true )
		{
			return GetHierarchyLinkAccessorValue( context, variable, throwOnError )?.HierarchyLink;
		}

		/// <summary>
		/// Comparison operator names are tried before logical operator names. Enum.TryParse also
		/// accepts numeric strings, so "1" always resolves to a comparison operator. Null is
		/// returned if neither parse succeeds.
		/// </summary>
		public static ComparisonOperator GetOperator( string value )
		{
			if ( Enum.TryParse( value, out ComparisonOperatorType comparisonOperator ) )
				return ComparisonOperator.GetOperator( comparisonOperator );

			if ( Enum.TryParse( value, out LogicalActivityOperatorType logicalOperator ) )
				return LogicalActivityOperator.GetLogicalOperator( logicalOperator );

			return null;
		}

	}
}
