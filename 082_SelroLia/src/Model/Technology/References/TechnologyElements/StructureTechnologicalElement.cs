/*
 * Wraps a technological process reference object as a structured element: parameters are read by
 * fixed GUID keys, and the element's type, shared common element and linked elements come from
 * named link groups. Each link accessor first checks that its group exists, so a missing group
 * gives null or an empty list instead of an indexer lookup. TypeSystemName prefers the common
 * element's type and falls back to the element's own type. The explicit interface members expose
 * the same data as strings, bools and providers, and CreateParameter either copies a KTEParameter
 * prototype or creates a new parameter object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References;
using SelroLia.DOCs.Technology.References;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class StructureTechnologicalElement : TechnologyElement, ITechnologicalElementParametersProvider
	{
		public static class TechnologicalElementLinks
		{
			public static readonly Guid StructureType = new Guid("7331b59c-1770-4c84-bfa6-7b2cc47318db");
			public static readonly Guid CommonTechnologicalElement = new Guid("682cc0b8-8501-4da6-a0b9-8a1f594b9e98");
			public static readonly Guid LinkedTechnologicalElements = new Guid("0fd42d74-c935-4f3b-867b-5016b4be43f7");
		}        
		
		public static class TechnologicalElementFields
		{
			public static readonly Guid Orientation = new Guid("4d054358-318e-41b2-9131-40e5ef0900af");			
			public static readonly Guid IsComplex = new Guid("8e06870d-0aab-47b1-b51b-8106bfa399e8");
			public static readonly Guid IconCAD = new Guid("216dcf7e-663a-485b-a885-4fce7f7464b0");
			public static readonly Guid CAD_ID = new Guid("2600c805-2ac5-4486-92e8-7c6602ab349d");
		}

		public StructureTechnologicalElement( TechnologicalProcessReference reference ) : base( reference )
		{
		}

		/// <summary>
		/// Walks up the Parent chain to the first StructuredTechnologicalProcess ancestor and
		/// returns null if the chain ends first. If that ancestor is in stand-alone changing mode
		/// and has copies, its first stand-alone copy is returned in its place. A copy that is not
		/// a StructuredTechnologicalProcess yields null through the as cast.
		/// </summary>
		public StructuredTechnologicalProcess Process
		{
			get
			{
				var c = Parent;
				while (true)
				{
					if (c == null)
                        return null;

					if (c is StructuredTechnologicalProcess)
					{
						if (c.StandAloneChanging && c.StandAloneCopies.Any())
                            return c.StandAloneCopies.FirstOrDefault() as StructuredTechnologicalProcess;
						return c as StructuredTechnologicalProcess;
					}
						
					c = c.Parent;
				}
			}
		}

		public StringParameter Orientation
		{
			get { return (StringParameter)ParameterValues[TechnologicalElementFields.Orientation]; }
		}

		public IconParameter IconCAD
		{
			get { return (IconParameter)ParameterValues[TechnologicalElementFields.IconCAD]; }
		}

		/// <summary>
		/// Reads the CAD_ID parameter through GetParameter rather than the indexer used by
		/// Orientation and IconCAD; the interface setter checks the result for null before writing.
		/// </summary>
		public StringParameter SearchString
		{
			get { return (StringParameter)ParameterValues.GetParameter( TechnologicalElementFields.CAD_ID ); }
		}

		public BooleanParameter IsComplex
		{
			get { return (BooleanParameter)ParameterValues.GetParameter(TechnologicalElementFields.IsComplex); }
		}               
		
		public TechnologicalElement TechnologicalElementType
		{
			get => StructureTypeLink?.LinkedObject as TechnologicalElement;
			set => StructureTypeLink?.SetLinkedObject( value );
		}

		public StructureTechnologicalElement CommonTechnologicalElement
		{
			get => CommonTechnologicalElementLink?.LinkedObject as StructureTechnologicalElement;
			set => CommonTechnologicalElementLink?.SetLinkedObject( value );
		}

		/// <summary>
		/// A non-empty name from the common element's type wins. If the common element is missing,
		/// has no type, or has an empty name, the element's own type is asked. With neither type,
		/// the result stays an empty string.
		/// </summary>
		public string TypeSystemName
		{
			get
			{
				var result = string.Empty;
				if (CommonTechnologicalElement != null)
					result = CommonTechnologicalElement.TechnologicalElementType != null ? CommonTechnologicalElement.TechnologicalElementType.TypeSystemName : string.Empty;
				if (string.IsNullOrEmpty(result) && TechnologicalElementType != null)
					result = TechnologicalElementType.TypeSystemName;
				return result;
			}
		}

		/// <summary>
		/// Looks the group up by GUID before indexing and returns null when this object has no such
		/// group, in which case the matching property setter does nothing.
		/// </summary>
		public OneToOneLink StructureTypeLink => Links.ToOne.LinkGroups.Find( TechnologicalElementLinks.StructureType ) != null ? Links.ToOne[TechnologicalElementLinks.StructureType] : null;
		public OneToOneLink CommonTechnologicalElementLink => Links.ToOne.LinkGroups.Find(TechnologicalElementLinks.CommonTechnologicalElement) != null ? Links.ToOne[TechnologicalElementLinks.CommonTechnologicalElement] : null;

		public OneToManyRelation TechnologicalElementsLink => Links.ToMany.LinkGroups.Find(TechnologicalElementLinks.LinkedTechnologicalElements) != null ? Links.ToMany[TechnologicalElementLinks.LinkedTechnologicalElements] : null;

		public List<StructureTechnologicalElement> LinkedTechnologicalElements
		{
			// Builds a new list on every call and keeps only linked objects that are
			// StructureTechnologicalElement, dropping objects of other types.
			get => TechnologicalElementsLink != null ? GetObjects( TechnologicalElementsLink.LinkGroup ).OfType<StructureTechnologicalElement>().ToList() : new List<StructureTechnologicalElement>();
		}
		
		#region ITechnologicalElementParametersProvider
		/// <summary>
		/// Name and Orientation convert implicitly from their parameter objects and write through
		/// Value; unlike SearchString and IsComplex, their setters do no null check.
		/// </summary>
		string ITechnologicalElementParametersProvider.Name { get => Name; set => Name.Value = value; }
		string ITechnologicalElementParametersProvider.TypeSystemName => TypeSystemName;
		string ITechnologicalElementParametersProvider.Orientation { get => Orientation; set => Orientation.Value = value; }
		ITechnologicalProcessParametersProvider ITechnologicalElementParametersProvider.TechnologicalProcess => Process;
		string ITechnologicalElementParametersProvider.SearchString { get => SearchString; set { if (SearchString != null) SearchString.Value = value;  } }        
		bool ITechnologicalElementParametersProvider.IsComplex { get => IsComplex; set { if (IsComplex != null) IsComplex.Value = value;  } }
		IEnumerable<ITechnologicalElementParametersProvider> ITechnologicalElementParametersProvider.LinkedTechnologicalElements => LinkedTechnologicalElements;
				
		IEnumerable<ITechnologicalParameterParametersProvider> IParametersOwnerParametersProvider.Parameters => Parameters.Objects.OfType<KTEParameter>();
		/// <summary>
		/// A non-null prototype must be a KTEParameter, otherwise InvalidOperationException is
		/// thrown. A prototype is copied into TechnologicalParametersGroup cast to OneToManyTable.
		/// A null argument instead creates a new object in Parameters.
		/// </summary>
		ITechnologicalParameterParametersProvider IParametersOwnerParametersProvider.CreateParameter( ITechnologicalParameterParametersProvider parameter )
		{
			if ( parameter != null && !( parameter is KTEParameter ) )
				throw new InvalidOperationException("Incorrect prototype type.");

			var prototype = parameter as KTEParameter;
			if (prototype != null)
			{
				return (ITechnologicalParameterParametersProvider)prototype.CreateCopy(TechnologicalParametersGroup as OneToManyTable);
			}
			else
				return (ITechnologicalParameterParametersProvider)Parameters.CreateReferenceObject();
		}
		#endregion
    
		/// <summary>
		/// Double dispatch: passes this element to the visitor's Visit overload for its own type.
		/// </summary>
		public override void Accept( ITechnologicalObjectsVisitor visitor )
		{
			visitor.Visit( this );
		}
    }
}
