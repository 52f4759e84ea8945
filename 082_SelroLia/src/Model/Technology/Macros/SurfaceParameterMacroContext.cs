/*
 * Supplies the macro context for a surface parameter by walking up from the parameter's reference
 * object to the nearest technological step, and from there through its operation to the process.
 * Both results are cached lazily in fields. A null result is not cached, so the walk runs again on
 * the next access. The nested accessor lets macro code read a parameter of a process surface by
 * surface text, parameter name and copy number. It returns a number when the value parses as one
 * and text otherwise. The piece selection, KTE and group DSE masters are always null here.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros
{
    public class SurfaceParameterMacroContext<TReference> : ParameterMacroContext<TReference>
        where TReference : Reference
    {
        private ITechnologicalProcessParametersProvider _masterTechnologyProcess;
        private ITechnologicalStepParametersProvider _masterTechnologyStep;

        public SurfaceParameterMacroContext(BaseTechnologicalSurfaceParameter<TReference> parameter)
            : base(parameter)
        {
        }

        /// <summary>
        /// Reached through the step's operation, so it depends on MasterTechnologyStep being found
        /// first.
        /// </summary>
        public override ITechnologicalProcessParametersProvider MasterTechnologyProcess
        {
            get
            {
                if (_masterTechnologyProcess == null)
                    _masterTechnologyProcess = MasterTechnologyStep.Operation.TechnologicalProcess;

                return _masterTechnologyProcess;
            }
        }

        public override ITechnologicalStepParametersProvider MasterTechnologyStep
        {
            get
            {
                if (_masterTechnologyStep == null)
                    _masterTechnologyStep = FindMasterTechnologyStep();

                return _masterTechnologyStep;
            }
        }

        public override IPieceSelectionParametersProvider MasterPieceSelection
        {
            get { return null; }
        }

        public override ITechnologicalElementParametersProvider MasterKTE
        {
            get { return null; }
        }

        public override ITechnologicalGroupDSEParametersProvider MasterGroupDSE
        {
            get { return null; }
        }

        /// <summary>
        /// Parameters are owned by the step found in the walk, not by the parameter object itself.
        /// </summary>
        public override IParametersOwnerParametersProvider ParametersOwner
        {
            get { return MasterTechnologyStep; }
        }

        /// <summary>
        /// Starts at the parameter's own ReferenceObject and follows MasterObject links upward. The
        /// first object that implements the step interface wins, and the result is null when the
        /// chain ends without one.
        /// </summary>
        private ITechnologicalStepParametersProvider FindMasterTechnologyStep()
        {
            for (ReferenceObject current = ReferenceObject; current != null; current = current.MasterObject)
            {
                if (current is ITechnologicalStepParametersProvider stepProvider)
                    return stepProvider;
            }

            return null;
        }

        /// <summary>
        /// Only a concrete TechnologicalStep yields an accessor; a step provider of another type,
        /// or no step, gives null.
        /// </summary>
        public TechnologicalProcessSurfaceParameterAccessor GetTechnologicalProcessSurfaceParameter()
        {
            if (MasterTechnologyStep != null && MasterTechnologyStep is TechnologicalStep step)
                return new TechnologicalProcessSurfaceParameterAccessor(step);

            return null;
        }

        /// <summary>
        /// Derives from MarshalByRefObject so macro code can reach it by reference across an
        /// application domain boundary.
        /// </summary>
        public class TechnologicalProcessSurfaceParameterAccessor : MarshalByRefObject
        {
            internal TechnologicalProcessSurfaceParameterAccessor(TechnologicalStep step)
            {
                Step = step;
            }

            private TechnologicalStep Step { get; set; }

            private TechnologicalProcess MasterTechnologyProcess
            {
                get
                {
                    if (Step == null)
                        return null;

                    return Step.MasterTechnologyProcess;
                }
            }

            /// <summary>
            /// Returns null for a blank surface or parameter name, a negative instance, or a step
            /// with no process or no surface reference instance.
            /// </summary>
            public DynamicType this[string teName, string parameterName, int instance = 0]
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(teName) || string.IsNullOrWhiteSpace(parameterName) || instance < 0)
                        return null;

                    if (MasterTechnologyProcess != null && MasterTechnologyProcess.TPSurfaceReferenceInstance != null)
                    {
                        // Loads the surface objects before the search, so the query sees them.
                        MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.Load();

                        // SrfcTxt must equal teName with a case-sensitive comparison, and CopyNmbr
                        // must equal instance; the first surface that matches wins.
                        TechnologicalProcessSurface surface = MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.OfType<TechnologicalProcessSurface>()
                            .FirstOrDefault(ro =>
                                string.Compare((string)(StringParameter)ro.ParameterValues[TechnologicalProcessSurface.ParametersData.SrfcTxt], teName, false) == 0
                                && (int)(Int32Parameter)ro.ParameterValues[TechnologicalProcessSurface.ParametersData.CopyNmbr] == instance);

                        if (surface == null)
                        {
                            // A missing surface with instance 0 gives null, but a missing copy
                            // above 0 throws. For example, ["A", "p", 2] with no copy 2 of surface
                            // A throws ArgumentException.
                            if (instance > 0)
                                throw new ArgumentException(string.Format("Поверхность '{0}' не найдена", teName));

                            return null;
                        }

                        // Loads the surface's parameters before matching them by name.
                        surface.SurfaceParametersReferenceInstance.Objects.Load();

                        // The name match is case-sensitive, and a parameter that is not found
                        // gives null.
                        TechnologicalProcessSurfaceParameter surfaceParameter = surface.SurfaceParametersReferenceInstance.Objects
                            .OfType<TechnologicalProcessSurfaceParameter>()
                            .FirstOrDefault(parameter => string.Compare(parameter.Name.ToString(), parameterName, false) == 0);

                        if (surfaceParameter != null)
                        {
                            double number;
                            // Parsing uses the current culture, so "12" comes back as the number
                            // 12 while "H7" comes back as the string.
                            if (double.TryParse(surfaceParameter.Value.ToString(), out number))
                                return (DynamicType)number;

                            return (DynamicType)surfaceParameter.Value.ToString();
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Returning null gives the remoting object an unlimited lifetime, so the proxy does
            /// not expire while a macro holds it.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
