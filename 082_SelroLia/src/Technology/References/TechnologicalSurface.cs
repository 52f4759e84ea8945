/*
 * Defines the processed-surface object shared by surface references, with derived classes
 * supplying the GUIDs of its links and parameters. Each surface has a one-to-one link to a TE
 * object and a one-to-many relation to surface parameters. When the TE link changes, the parameter
 * list is rebuilt from the TE's own parameter values. Before saving, the surface must have a TE
 * and a non-blank name, and its TE plus copy number must be unique within the reference. Saving
 * and deleting both notify the master object through OnParameterChanged(null).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References;

namespace SelroLia.Technology.References
{
    public abstract class TechnologicalSurface<TReference, TSurfaceParametersReference> : SpecialReferenceObject<TReference>
        where TReference : Reference
        where TSurfaceParametersReference : Reference
    {
        internal TechnologicalSurface(TReference reference) : base(reference) { }

		public TechnologicalProcess GetTP()
		{
			return Reference.LinkInfo.RootMasterObject as TechnologicalProcess;
		}

		public abstract Guid GetSurfaceLinksTE { get; }
		public abstract Guid GetSurfaceParameters { get; }
		public abstract Guid GetSrfcTxt { get; }
		public abstract Guid GetCopyNmbr { get; }

        public OneToOneLink SurfaceLinksTE
        {
            // The link group is looked up first, so a class without this link gives null instead
            // of indexing a missing group.
            get { return Links.ToOne.LinkGroups.Find(GetSurfaceLinksTE) == null ? null : Links.ToOne[GetSurfaceLinksTE]; }
        }

        public OneToManyRelation SurfaceParameters
        {
            get { return Links.ToMany.LinkGroups.Find(GetSurfaceParameters) == null ? null : Links.ToMany[GetSurfaceParameters]; }
        }

        public ReferenceObject TE
        {
            get { return SurfaceLinksTE == null ? null : SurfaceLinksTE.LinkedObject; }
        }

        public StringParameter SrfcTxt
        {
            get { return (StringParameter)ParameterValues[GetSrfcTxt]; }
        }

        public Int32Parameter CopyNmbr
        {
            get { return (Int32Parameter)ParameterValues[GetCopyNmbr]; }
        }

		public TSurfaceParametersReference SurfaceParametersReferenceInstance
        {
            get
            {
                // Returns null when the relation is absent or its linked reference is not of the
                // expected type.
                if (SurfaceParameters == null)
                    return default(TSurfaceParametersReference);
                return SurfaceParameters.LinkReference as TSurfaceParametersReference;
            }
        }

        protected override void OnDelete()
        {
            // The base delete runs first and the master is notified afterward. The same order is
            // used in OnSave.
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        protected override bool OnSaving()
        {
            // Validation runs before the base save. Any exception thrown here aborts the save.
            CheckFilling();
            CheckForUnique();
            return base.OnSaving();
        }

        private void CheckFilling()
        {
            if (TE == null)
                throw new InvalidOperationException("Не указана обрабатываемая поверхность");
            // A name made only of whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(SrfcTxt.ToString()))
                throw new InvalidOperationException("Не указано наименование объекта списка \"Обрабатываемые поверхности\"");
        }

        private void CheckForUnique()
        {
            // The surface compares itself with every other surface in the same reference and skips
            // itself by Guid. Two surfaces on the same TE with copy numbers 1 and 1 are rejected,
            // while 1 and 2 are allowed.
            foreach (TechnologicalSurface<TReference, TSurfaceParametersReference> surface in Reference.Objects.OfType<TechnologicalSurface<TReference, TSurfaceParametersReference>>())
            {
                if (surface.SystemFields.Guid == SystemFields.Guid)
                    continue;

                if (TE.SystemFields.Guid == surface.TE.SystemFields.Guid && CopyNmbr.ToInt32(CultureInfo.CurrentCulture) == surface.CopyNmbr.ToInt32(CultureInfo.CurrentCulture))
                {
                    throw new InvalidOperationException(String.Format(
                        "Такая поверхность с номером экземпляра \"{0}\" уже добавлена к списку объектов \"Обрабатываемые поверхности\". Измените номер экземпляра.", CopyNmbr));
                }
            }
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        protected override string ToStringBase()
        {
            return SrfcTxt.ToString();
        }

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);

            // Only a change to the TE link triggers regeneration. Other link changes go only to
            // the base handler.
            if (link == SurfaceLinksTE)
            {
                RegenerateSurfaceParameters();
            }
        }

        private void RegenerateSurfaceParameters()
        {
            // The objects are loaded and then snapshotted with ToArray, so deleting them does not
            // change the sequence being iterated. Every existing surface parameter is deleted,
            // even when the TE was merely cleared.
            SurfaceParametersReferenceInstance.Objects.Load();
            foreach (ReferenceObject par in SurfaceParametersReferenceInstance.Objects.OfType<ReferenceObject>().ToArray())
            {
                par.Delete();
            }
            if (TE != null)
            {
                foreach (Parameter par in TE.ParameterValues)
                {
                    // System parameters and those in the ignored list are skipped. Every remaining
                    // TE parameter becomes a surface parameter named after its field name.
                    if (!par.ParameterInfo.IsSystem)
                    {
                        if (!_ignoredSurfaceParameters.Contains(par.ParameterInfo.Guid))
                        {
                            SelroLia.Model.Technology.References.BaseTechnologicalSurfaceParameter<TSurfaceParametersReference> param =
                                (SelroLia.Model.Technology.References.BaseTechnologicalSurfaceParameter<TSurfaceParametersReference>)SurfaceParametersReferenceInstance.CreateReferenceObject();
                            param.Name.Value = par.ParameterInfo.FieldName;
                            // An expression is written only when the source value is non-null, and
                            // the text comes from the derived class.
                            if (par.Value != null)
                            {
                                param.Expression.Value = BuildDefaultExpressionForParameter(par);
                            }
                            param.EndChanges();
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Each closed generic type has its own list, which its static constructor fills with the
		/// same five GUIDs.
		/// </summary>
		private static readonly List<Guid> _ignoredSurfaceParameters =
			new List<Guid>();

		static TechnologicalSurface()
		{
            TechnologicalSurface<TReference, TSurfaceParametersReference>._ignoredSurfaceParameters.Add(new Guid("9eb734dc-b71b-46f6-bbbc-376f0e84af3a"));
            TechnologicalSurface<TReference, TSurfaceParametersReference>._ignoredSurfaceParameters.Add(new Guid("78a71c2c-fe5b-4d8e-84c6-c987fa898e86"));
            TechnologicalSurface<TReference, TSurfaceParametersReference>._ignoredSurfaceParameters.Add(new Guid("035b241a-6157-46eb-a0a4-39c6e09fcbfd"));
            TechnologicalSurface<TReference, TSurfaceParametersReference>._ignoredSurfaceParameters.Add(new Guid("043493b2-597b-4a5a-8c5e-f9f4ffa0cff4"));
            TechnologicalSurface<TReference, TSurfaceParametersReference>._ignoredSurfaceParameters.Add(new Guid("cef7090d-8008-44fa-8f86-4758aef373e4"));
		}

		/// <summary>
		/// Called only with parameters whose Value is non-null. It returns the initial expression
		/// for the generated surface parameter.
		/// </summary>
		protected abstract string BuildDefaultExpressionForParameter(Parameter parameter);
	}

	/// <summary>
	/// A process-level surface that supplies its own link and parameter GUIDs, and uses the TE
	/// parameter's value text as the default expression.
	/// </summary>
	public class TechnologicalProcessSurface : TechnologicalSurface<TechnologicalProcessSurfaceReference, SelroLia.Model.Technology.References.TechnologicalProcessSurfaceParametersReference>
    {
        public static class ParametersData
        {
            public static readonly Guid SrfcTxt = new Guid("81597BB2-16DD-4912-A060-59053DC6DD8A");
            public static readonly Guid CopyNmbr = new Guid("FE546317-88D3-4160-BB87-CAA6224AAD74");
            public static readonly Guid SurfaceLinksTE = new Guid("0EA0FB68-A5C0-4F88-BF10-4CE3CD5DC3A1");
            public static readonly Guid SurfaceParameters = new Guid("E99333B3-AB56-42D1-84B5-C869442A256D");
        }

        internal TechnologicalProcessSurface(TechnologicalProcessSurfaceReference reference) : base(reference) { }

        public override Guid GetSurfaceLinksTE { get { return ParametersData.SurfaceLinksTE; } }
        public override Guid GetSurfaceParameters { get { return ParametersData.SurfaceParameters; } }
        public override Guid GetSrfcTxt { get { return ParametersData.SrfcTxt; } }
        public override Guid GetCopyNmbr { get { return ParametersData.CopyNmbr; } }

        protected override string BuildDefaultExpressionForParameter(Parameter parameter)
        {
            return parameter.Value.ToString();
        }
    }
}
