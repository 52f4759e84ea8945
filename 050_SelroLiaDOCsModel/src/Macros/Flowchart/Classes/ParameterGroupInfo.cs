/*
 * Wraps one of three sources of one-to-one parameters: a reference's description, a class object,
 * or a reference's hierarchy group. Instances come only from the three static factories, each
 * setting one kind flag. Parameters resolves the matching collection on first read and caches it,
 * and GetParameter searches it by Guid. Equality requires the same reference and kind, and for
 * classes the same class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	public class ParameterGroupInfo
	{
		private ParameterInfoCollection _parameters;

		public static ParameterGroupInfo LoadReferenceInfo( ReferenceInfo referenceInfo )
		{
			// Casting to object forces a plain null check, bypassing any overloaded equality
			// operator.
			if ( (object)referenceInfo == null )
				return null;

			return new ParameterGroupInfo { Reference = referenceInfo, IsReferenceInfo = true };
		}

		public static ParameterGroupInfo LoadClass( ClassObject classObject )
		{
			if ( (object)classObject == null )
				return null;

			// Reference is taken from the owning reference group, so a class group compares and
			// hashes against that reference.
			return new ParameterGroupInfo { Reference = classObject.Classes.Owner.ReferenceGroup.ReferenceInfo, Class = classObject, IsClass = true };
		}

		public static ParameterGroupInfo LoadHierarchy( ReferenceInfo referenceInfo )
		{
			if ( (object)referenceInfo == null )
				return null;

			return new ParameterGroupInfo { Reference = referenceInfo, IsHierarchy = true };
		}

		public ReferenceInfo Reference { get; private set; }

		public ClassObject Class { get; private set; }

		public bool IsReferenceInfo { get; private set; }

		public bool IsClass { get; private set; }

		public bool IsHierarchy { get; private set; }

		public ParameterInfoCollection Parameters
		{
			get
			{
				// Resolved once, and later reads return the cached collection.
				if ( _parameters == null )
				{
					if ( IsReferenceInfo )
					{
						_parameters = Reference.Description.OneToOneParameters;
					}
					else if ( IsClass )
					{
						_parameters = Class.OneToOneParameters;
					}
					else if ( IsHierarchy )
					{
						_parameters = Reference.Description.HierarchyGroup.OneToOneParameters;
					}
					else
					{
						// Reached only if no kind flag is set, which the factories never leave.
						throw new NotSupportedException();
					}
				}

				return _parameters;
			}
		}

		private ParameterGroupInfo()
		{
		}

		public ParameterInfo GetParameter( Guid parameterGuid )
		{
			return Parameters.Find( parameterGuid );
		}

		public override bool Equals( object obj )
		{
			var info = obj as ParameterGroupInfo;

			if ( (object)info == null )
				return false;

			if ( Reference != info.Reference )
				return false;

			// Branches on this instance's kind, and the other must have the same flag set.
			if ( IsReferenceInfo )
			{
				if ( IsReferenceInfo != info.IsReferenceInfo
					|| Reference != info.Reference )
					return false;
			}
			else if ( IsHierarchy )
			{
				if ( IsHierarchy != info.IsHierarchy
					|| Reference != info.Reference )
					return false;
			}
			else if ( IsClass )
			{
				if ( IsClass != info.IsClass
					|| Class != info.Class )
					return false;
			}
			else
			{
				return false;
			}

			return true;
		}

		public static bool operator ==( ParameterGroupInfo left, ParameterGroupInfo right )
		{
			// The static object.Equals returns true for two nulls and false for one null before
			// calling the override.
			return Equals( left, right );
		}

		public static bool operator !=( ParameterGroupInfo left, ParameterGroupInfo right )
		{
			return !Equals( left, right );
		}

		public override int GetHashCode()
		{
			// Uses only Reference, which Equals requires to match, so different kinds on one
			// reference share a hash.
			return (object)Reference == null ? 0 : Reference.GetHashCode();
		}
	}
}
