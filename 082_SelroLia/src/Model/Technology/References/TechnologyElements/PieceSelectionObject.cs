/*
 * A technology element for piece selection that exposes its one-to-one links (sketch file, part
 * drawing, nomenclature item, piece type, material) and a template drawing reached through the
 * piece type object. It implements several provider interfaces explicitly and maps each one onto
 * its parameters collection and these link getters. When newly added under a nomenclature master,
 * it takes the master's name and first linked file as its sketch. Changes to the sketch link raise
 * SketchChanged. AttachDrawingToDocument adds the part drawing to a document and writes piece
 * parameter values into that drawing's CAD context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Materials;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.References.TechnologicalComputations;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	/// <summary>
	/// Объект выбора заготовки
	/// </summary>
	public class PieceSelectionObject : TechnologyElement,
		IPieceSelectionParametersProvider,
		ITechnologicalObjectParametersProvider,
		ITechnologicalObjectSketchProvider,
		IParametersOwnerParametersProvider,
		ISupportPreviewParameters
	{
		#region static

		#region ToOneLinks

		/// <summary>
		/// Связи 1-к-1
		/// </summary>
		public static class ToOneLinks
		{
			/// <summary>
			/// Ссылка на позицию массового состава заготовки
			/// </summary>
			public static readonly Guid PieceNomenclatureObject = new Guid( "5bc274b1-d970-40fa-8186-87c5181cdc67" );

			/// <summary>
			/// Тип заготовки
			/// </summary>
			public static readonly Guid PieceType = new Guid( "56f9676a-5ca2-4f6c-b0d4-f1e06f823173" );

			/// <summary>
			/// Типовой 2D-чертеж заготовки
			/// </summary>
			public static readonly Guid PieceTemplateDrawing = new Guid( "644e9800-a312-4c1a-8f0c-3018ada84d07" );

			/// <summary>
			/// Материал заготовки
			/// </summary>
			public static readonly Guid PieceMaterial = new Guid( "e9720e4c-18ff-4c3b-831c-3caa8b4ee3e7" );
		}

		#endregion //ToOneLinks

		#endregion //static

		#region Properties

		/// <summary>
		/// Файл технологического эскиза в составе заготовки
		/// </summary>
		public FileObject SketchFile
		{
			// Null when the link is absent or the linked object is not a file object.
			get { return SketchFileLink != null ? SketchFileLink.LinkedObject as FileObject : null; }
		}

		/// <summary>
		/// Ссылка на файл технологического эскиза заготовки
		/// </summary>
		public OneToOneLink SketchFileLink
		{
			// The group is looked up first, so a class without this group yields null instead of
			// an indexer lookup. The other link getters follow the same pattern.
			get { return Links.ToOne.LinkGroups.Find( TechnologicalProcess.OneToOneGroups.SketchFile ) != null ? Links.ToOne[ TechnologicalProcess.OneToOneGroups.SketchFile ] : null; }
		}

		/// <summary>
		/// Файл чертежа детали
		/// </summary>
		public FileObject DrawingFile
		{
			get { return DrawingFileLink != null ? DrawingFileLink.LinkedObject as FileObject : null; }
		}

		/// <summary>
		/// Ссылка на файл чертежа детали
		/// </summary>
		public OneToOneLink DrawingFileLink
		{
			// Unlike the piece links, this one uses a group shared through TechnologyElement.
			get { return Links.ToOne.LinkGroups.Find( TechnologyElement.TechnologyCommonGroups.PieceDrawing ) != null ? Links.ToOne[ TechnologyElement.TechnologyCommonGroups.PieceDrawing ] : null; }
		}

		/// <summary>
		/// Ссылка на позицию массового состава заготовки
		/// </summary>
		public OneToOneLink PieceNomenclatureObjectLink
		{
			get { return Links.ToOne.LinkGroups.Find( ToOneLinks.PieceNomenclatureObject ) != null ? Links.ToOne[ ToOneLinks.PieceNomenclatureObject ] : null; }
		}

		/// <summary>
		/// Позиция массового состава заготовки
		/// </summary>
		public NomenclatureObject PieceNomenclatureObject
		{
			get { return PieceNomenclatureObjectLink != null ? PieceNomenclatureObjectLink.LinkedObject as NomenclatureObject : null; }
		}

		/// <summary>
		/// Ссылка на тип заготовки
		/// </summary>
		public OneToOneLink PieceTypeLink
		{
			get { return Links.ToOne.LinkGroups.Find( ToOneLinks.PieceType ) != null ? Links.ToOne[ ToOneLinks.PieceType ] : null; }
		}

		/// <summary>
		/// Тип заготовки
		/// </summary>
		public ReferenceObject PieceTypeObject
		{
			get { return PieceTypeLink != null ? PieceTypeLink.LinkedObject : null; }
		}

		/// <summary>
		/// Ссылка на материал заготовки
		/// </summary>
		public OneToOneLink PieceMaterialLink
		{
			get { return Links.ToOne.LinkGroups.Find( ToOneLinks.PieceMaterial ) != null ? Links.ToOne[ ToOneLinks.PieceMaterial ] : null; }
		}

		/// <summary>
		/// Материал заготовки
		/// </summary>
		public MaterialReferenceObject PieceMaterial
		{
			get { return PieceMaterialLink != null ? PieceMaterialLink.LinkedObject as MaterialReferenceObject : null; }
		}

		/// <summary>
		/// Ссылка на типовой чертеж детали
		/// </summary>
		public OneToOneLink PieceTemplateDrawingLink
		{
			// Two-step lookup: the piece type object, then the template drawing group on that
			// object. A missing step at either level gives null.
			get { return PieceTypeObject != null ? PieceTypeObject.Links.ToOne.LinkGroups.Find( ToOneLinks.PieceTemplateDrawing ) != null ? PieceTypeObject.Links.ToOne[ ToOneLinks.PieceTemplateDrawing ] : null : null; }
		}

		/// <summary>
		/// Типовой 2D-чертеж заготовки
		/// </summary>
		public FileObject PieceTemplateDrawing
		{
			get { return PieceTemplateDrawingLink != null ? PieceTemplateDrawingLink.LinkedObject as FileObject : null; }
		}

		/// <summary>
		/// Группа связей с вычислениями
		/// </summary>
		public OneToManyRelation ComputationsGroup
		{
			get { return Links.ToMany.LinkGroups.Find( TechnologyElementToManyTables.TechnologicalComputations ) != null ? Links.ToMany[ TechnologyElementToManyTables.TechnologicalComputations ] : null; }
		}

		/// <summary>
		/// Вычисления при нормировании
		/// </summary>
		public TechnologicalComputationsReference Computations
		{
			// The link reference is cast directly, so a reference of any other type throws here.
			get { return ComputationsGroup == null ? null : (TechnologicalComputationsReference) ComputationsGroup.LinkReference; }
		}

		#endregion //Properties

		#region Constructors
		/// <summary>
		/// Конструктор
		/// </summary>
		public PieceSelectionObject( TechnologicalProcessReference reference ) : base( reference )
		{
		}
		#endregion //Constructors

		#region Public Methods

		/// <summary>
		/// Получить информацию о параметрах для панели предпросмотра
		/// </summary>
		/// <returns>Информация для панели предпросмотра</returns>
		public IEnumerable<PreviewParameterInfo> GetPreviewParameters()
		{
			// Only PieceSelectionParameter entries are included. The query is deferred and runs
			// when enumerated.
			return Parameters.Objects.OfType<PieceSelectionParameter>().Select( parameter => new PreviewParameterInfo
			{
				Name = parameter.Name,
				Value = parameter.Value
			} );
		}
		#endregion //Public Methods

		#region ITechnologicalObjectParametersProvider

		FileObject ITechnologicalObjectSketchProvider.Sketch
		{
			get { return SketchFile; }
		}

		CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver
		{
			// The receivers get a delegate rather than the file, so SketchFile is read when the
			// delegate is invoked.
			get { return new CADObjectReceiver( () => SketchFile ); }
		}

		CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver
		{
			get { return new CADValuesReceiver( () => SketchFile ); }
		}

		/// <summary>
		/// Backing delegate for the explicit event, raised from OnLinkChanged.
		/// </summary>
		private EventHandler _sketchChanged;
		event EventHandler ITechnologicalObjectSketchProvider.SketchChanged
		{
			add { _sketchChanged += value; }
			remove { _sketchChanged -= value; }
		}

		IEnumerable<ITechnologicalParameterParametersProvider> IParametersOwnerParametersProvider.Parameters
		{
			get { return Parameters.Objects.OfType<TechnologicalParameter>(); }
		}

		ITechnologicalParameterParametersProvider IParametersOwnerParametersProvider.CreateParameter( ITechnologicalParameterParametersProvider parameter )
		{
			// A null prototype is allowed and creates a new parameter. A non-null prototype must
			// be a TechnologicalParameter.
			if( parameter != null && !( parameter is TechnologicalParameter ) )
				throw new InvalidOperationException( "Incorrect prototype type." );

			var copyableParameter = parameter as TechnologicalParameter;
			// A prototype is copied into TechnologicalParametersGroup. Without one, a default
			// parameter object is created.
			return copyableParameter != null ? (ITechnologicalParameterParametersProvider) copyableParameter.CreateCopy( TechnologicalParametersGroup as OneToManyTable ) : (ITechnologicalParameterParametersProvider) Parameters.CreateReferenceObject();
		}

		#endregion //ITechnologicalObjectParametersProvider

		#region IPieceSelectionParametersProvider

		FileObject IPieceSelectionParametersProvider.PieceDrawing
		{
			get { return DrawingFile; }
			set { DrawingFileLink.SetLinkedObject( value ); }
		}

		IEnumerable<ITechnologicalParameterParametersProvider> IPieceSelectionParametersProvider.PieceParameters
		{
			get { return Parameters.Objects.OfType<PieceSelectionParameter>(); }
		}

		ITechnologicalParameterParametersProvider IPieceSelectionParametersProvider.CreatePieceParameter( ITechnologicalParameterParametersProvider parameter )
		{
			// Null creates an object of the piece parameter class. Otherwise the prototype is
			// copied after only a cast to ReferenceObject, with no type check as in
			// CreateParameter.
			return parameter == null
				? (ITechnologicalParameterParametersProvider) Parameters.CreateReferenceObject( ( (TechnologicalParametersClassTree) Parameters.Classes ).PieceParameter )
				: (ITechnologicalParameterParametersProvider) ( (ReferenceObject) parameter ).CreateCopy( (OneToManyTable) TechnologicalParametersGroup );
		}

		void IPieceSelectionParametersProvider.AttachDrawingToDocument( EngineeringDocumentObject document )
		{
			// A null document throws, while a missing part drawing returns without touching the
			// document.
			if( document == null )
			{
				throw new ArgumentNullException( "document", "Не задан документ для подключения чертежа" );
			}

			if( DrawingFile == null )
			{
				return;
			}

			// The file is added and changes applied before its context for this document is read.
			document.AddFile( DrawingFile );
			document.ApplyChanges();

			SelroLiaCadContext context;

			byte[] documentDrawingContext = DrawingFile.FindFileContext( document );

			// A null or empty stored context starts a fresh one. Otherwise existing values are
			// loaded and kept unless overwritten below.
			if( documentDrawingContext == null || documentDrawingContext.Length == 0 )
			{
				context = new SelroLiaCadContext();
			}
			else
			{
				context = new SelroLiaCadContext( documentDrawingContext );
			}

			foreach( var parameter in Parameters.Objects.OfType<PieceSelectionParameter>() )
			{
				ReferenceObject descriptionParameter = parameter.DescriptionPieceParameter;

				if( descriptionParameter != null )
				{
					// The variable name comes from a fixed field of the description parameter.
					// Parameters with an empty name or a null value are skipped.
					string descriptionParameterName = descriptionParameter[ new Guid( "4587058a-866c-4c1d-81c4-ef2bba8b2f91" ) ].Value.ToString();

					if( !string.IsNullOrEmpty( descriptionParameterName ) && parameter.Value != null )
					{
						double result;

						// Numeric text is stored as a real: "12.5" becomes a real where the
						// current culture reads '.' as the decimal point. Text that does not
						// parse, such as "Ø20", is stored as text.
						if( Double.TryParse( parameter.Value, out result ) )
						{
							context.SetReal( descriptionParameterName, result );
						}
						else
						{
							context.SetText( descriptionParameterName, parameter.Value.ToString() );
						}
					}
				}
			}

			// The whole context is written back once, after all parameters have been set.
			document.SaveFileContext( context.GetData(), DrawingFile );
		}

		#endregion //IPieceSelectionParametersProvider

		#region Protected methods

		/// <inheritdoc />
		protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
		{
			// Only changes to the sketch link notify subscribers. The base handler runs in every
			// case.
			if( link == SketchFileLink )
			{
				_sketchChanged?.Invoke( this, null );
			}
			base.OnLinkChanged( link, addedObject, removedObject );
		}

		/// <inheritdoc />
		protected override void OnBeginChanges( bool isAdded )
		{
			base.OnBeginChanges( isAdded );

			// Initialisation applies only to newly added objects that have a master.
			if( !isAdded )
				return;

			if( MasterObject == null )
				return;

			// The display name is taken from the master's ToString.
			Name.Value = MasterObject.ToString();

			var masterNomenclatureObject = MasterObject as NomenclatureObject;
			if( masterNomenclatureObject == null )
				return;

			// Takes the first file linked to the master nomenclature item. If there is none, the
			// sketch link is set to null.
			var sketchFile = masterNomenclatureObject.GetAllLinkedFiles().FirstOrDefault();
			SketchFileLink.SetLinkedObject( sketchFile );
		}

		#endregion //Protected methods

		#region IAcceptable
		/// <inheritdoc />
		public override void Accept( ITechnologicalObjectsVisitor visitor )
		{
			// Double dispatch: the visitor's overload for PieceSelectionObject is chosen.
			visitor.Visit( this );
		}
		#endregion
	}
}
