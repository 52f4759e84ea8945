/*
 * Gives macros access to a technological step parameter's surroundings: the owning process, step
 * and piece selection, the surfaces attached to the step or process, and the step's other
 * parameters by name. Macro code calls GetSurfaces to get a SurfacesAccessor and indexes it by
 * order number or surface text to get a SurfaceAccessor. From there, ТекЭкземп, СледЭкземп or
 * ПредЭкземп give a SurfaceParametersListAccessor, and indexing that by name gives a
 * SurfaceParameterAccessor with nominal, tolerance and deviation values. Each accessor keeps the
 * MacroContext it was built with and wraps reference objects through CreateObject before handing
 * them on. Lookups load the relevant reference collections just before searching them; a missing
 * surface or surface parameter throws ArgumentException, while a missing step parameter yields a
 * bracketed text marker.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros
{
    /// <summary>
    /// Macro context for a step parameter whose reference object is either a technological step or
    /// a piece selection; the KTE and group DSE masters are never available here and always return
    /// null.
    /// </summary>
    public class StepParameterMacroContext : ParameterMacroContext<TechnologicalStepParameterReference>
    {
        /// <summary>
        /// Resolves the owning process in two stages: the parameter's own master object is used
        /// directly when it already provides process parameters, otherwise the process is reached
        /// through the step's operation.
        /// </summary>
        public override ITechnologicalProcessParametersProvider MasterTechnologyProcess
        {
            get
            {
                // Checked first so that a parameter attached straight to a process resolves even
                // when the reference object is not a step.
                if (Parameter.MasterObject is ITechnologicalProcessParametersProvider)
                {
                    return Parameter.MasterObject as ITechnologicalProcessParametersProvider;
                }

                // When the reference object is a piece selection rather than a step,
                // MasterTechnologyStep is null and there is no path to a process, so null is
                // returned instead of dereferencing it.
                if (MasterTechnologyStep == null)
                    return null;

                return MasterTechnologyStep.Operation.TechnologicalProcess;
            }
        }

        /// <summary>
        /// Null whenever the reference object does not implement the step provider interface, for
        /// example when it is a piece selection.
        /// </summary>
        public override ITechnologicalStepParametersProvider MasterTechnologyStep => ReferenceObject as ITechnologicalStepParametersProvider;

        public override IPieceSelectionParametersProvider MasterPieceSelection => ReferenceObject as IPieceSelectionParametersProvider;

        public override ITechnologicalElementParametersProvider MasterKTE => null;

        public override ITechnologicalGroupDSEParametersProvider MasterGroupDSE => null;

        /// <summary>
        /// Prefers the step and falls back to the piece selection; the cast on the left makes both
        /// operands of ?? the same type. It is null only when the reference object is neither.
        /// </summary>
        public override IParametersOwnerParametersProvider ParametersOwner => (IParametersOwnerParametersProvider)MasterTechnologyStep ?? MasterPieceSelection;

        public StepParameterMacroContext(TechnologicalStepParameter parameter, TechnologicalStep step)
            : base(parameter, step)
        {
        }

        /// <summary>
        /// The step provider is narrowed to the concrete TechnologicalStep class; if it is not one,
        /// the accessor gets a null step and all its indexers return null.
        /// </summary>
        public SurfacesAccessor GetSurfaces()
        {
            return new
                SurfacesAccessor(MasterTechnologyStep as TechnologicalStep, this);
        }

        /// <summary>
        /// Throws ArgumentNullException from the accessor constructor when the reference object is
        /// not a step, so macros on piece selections cannot use this method.
        /// </summary>
        public StepParameterAccessor GetStepParameterAccessor()
        {
            return new StepParameterAccessor(MasterTechnologyStep, this);
        }

        /// <summary>
        /// Доступ к поверхностям в макросах
        /// </summary>
        public class SurfacesAccessor : MarshalByRefObject
        {
            /// <summary>
            /// Passed on to each SurfaceAccessor so that surfaces are wrapped through the same
            /// context the macro runs in.
            /// </summary>
            private MacroContext _context;
            private TechnologicalStep Step { get; set; }
            /// <summary>
            /// Derived from Step on every read; with a null Step it is null too, which disables the
            /// process fallback in both indexers.
            /// </summary>
            private TechnologicalProcess MasterTechnologyProcess => Step?.MasterTechnologyProcess;

            internal SurfacesAccessor(TechnologicalStep step, MacroContext context)
            {
                Step = step;
                _context = context;
            }

            /// <summary>
            /// Доступ к поверхности по индексу (нумерация поверхностей начинается с 1).
            /// </summary>
            /// <param name="number">Номер поверхности</param>
            /// <returns>Поверхность или null. Метод выбросит исключение, если поверхность не найдена</returns>
            public SurfaceAccessor this[int number]
            {
                get
                {
                    // Step surfaces take priority: process surfaces are searched only when there
                    // is no step or the step has no surface reference, not when the step simply
                    // lacks the requested number.
                    if (Step != null && Step.StepSurfaceReferenceInstance != null)
                    {
                        Step.StepSurfaceReferenceInstance.Objects.Load();
                        // The number is matched against the surface's system order field, so
                        // number 1 finds the surface whose Order is 1 rather than the first item
                        // in the collection.
                        var surface = Step.StepSurfaceReferenceInstance.Objects.OfType<TechnologicalStepSurface>().FirstOrDefault(ro => ro.SystemFields.Order == number);

                        if (surface == null)
                        {
                            throw new ArgumentException($"Поверхность № {number} не найдена");
                        }

                        return SurfaceAccessor.GetAccessor(surface, _context);
                    }
                    
                    // Fallback for the case where the step has no surface reference: the same
                    // order-number lookup runs over the process's own surfaces.
                    if (MasterTechnologyProcess != null && MasterTechnologyProcess.TPSurfaceReferenceInstance != null)
                    {
                        MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.Load();
                        var surface = MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.OfType<TechnologicalProcessSurface>().FirstOrDefault(ro => ro.SystemFields.Order == number);

                        if (surface == null)
                        {
                            throw new ArgumentException($"Поверхность № {number} не найдена");
                        }

                        return SurfaceAccessor.GetAccessor(surface, _context);
                    }

                    // Reached only when neither a step surface reference nor a process surface
                    // reference exists; a missing surface in an existing collection throws
                    // instead.
                    return null;
                }
            }

            /// <summary>
            /// Доступ к поверхности по имени технологической поверхности.
            /// </summary>
            /// <param name="teName">Имя поверхности</param>
            /// <returns>Поверхность или null. Метод выбросит исключение, если поверхность не найдена</returns>
            public SurfaceAccessor this[string teName]
            {
                get
                {
                    if (Step != null && Step.StepSurfaceReferenceInstance != null)
                    {
                        Step.StepSurfaceReferenceInstance.Objects.Load();
                        // Matches by the surface text parameter with exact string equality, so the
                        // name is case-sensitive and the first surface with that text wins.
                        var surface = Step.StepSurfaceReferenceInstance.Objects.OfType<TechnologicalStepSurface>().FirstOrDefault(ro => (string)ro.ParameterValues[TechnologicalStepSurface.ParametersData.SrfcTxt] == teName);

                        if (surface == null)
                        {
                            throw new ArgumentException($"Поверхность '{teName}' не найдена");
                        }

                        return SurfaceAccessor.GetAccessor(surface, _context);
                    }
                    
                    // Same fallback rule as the numeric indexer: process surfaces are searched by
                    // name only when the step's surface reference is unavailable.
                    if (MasterTechnologyProcess != null && MasterTechnologyProcess.TPSurfaceReferenceInstance != null)
                    {
                        MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.Load();
                        var surface = MasterTechnologyProcess.TPSurfaceReferenceInstance.Objects.OfType<TechnologicalProcessSurface>().FirstOrDefault(ro => (string)ro.ParameterValues[TechnologicalStepSurface.ParametersData.SrfcTxt] == teName);

                        if (surface == null)
                        {
                            throw new ArgumentException($"Поверхность '{teName}' не найдена");
                        }

                        return SurfaceAccessor.GetAccessor(surface, _context);
                    }

                    // Null here means there was no surface collection to search at all, as opposed
                    // to the exception for an unknown name.
                    return null;
                }
            }
            /// <summary>
            /// Returning null gives this remoting object an unlimited lease, so a macro holding the
            /// accessor across an application domain boundary does not lose it when a lease times
            /// out.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        /// <summary>
        /// Доступ к поверхности в макросах
        /// </summary>
        public abstract class SurfaceAccessor : ParameterAccessor
        {
            internal SurfaceAccessor(ObjectAccessor surface)
                : base(surface)
            {
            }

            /// <summary>
            /// The surface's system order, the same value the numeric indexer of SurfacesAccessor
            /// matches against.
            /// </summary>
            public DynamicType Номер => Object.SystemFields.Order;

            /// <summary>
            /// Диаметр, длина и т. параметр элемента из которого была получена поверхность.
            /// </summary>
            public virtual DynamicType Наименование => string.Empty;

            /// <summary>
            /// Параметры копии текущего экземпляра.
            /// </summary>
            public SurfaceParametersListAccessor ТекЭкземп => new SurfaceParametersListAccessor(Object, Context);

            /// <summary>
            /// Параметры текущего экземпляра из последующего техпроцесса
            /// </summary>
            public virtual SurfaceParametersListAccessor СледЭкземп => null;

            /// <summary>
            /// Параметры текущего экземпляра из предыдущего техпроцесса
            /// </summary>
            public virtual SurfaceParametersListAccessor ПредЭкземп => null;

            /// <summary>
            /// Two overloads pick the concrete accessor by the static surface type; the context
            /// wraps the surface before it is passed to the base ParameterAccessor.
            /// </summary>
            internal static SurfaceAccessor GetAccessor(TechnologicalStepSurface surface, MacroContext context)
            {
                return new TechnologyStepSurfaceAccessor(context.CreateObject(surface));
            }

            internal static SurfaceAccessor GetAccessor(TechnologicalProcessSurface surface, MacroContext context)
            {
                return new TechnologyProcessSurfaceAccessor(context.CreateObject(surface));
            }
        }

        /// <summary>
        /// Accessor for a surface owned by a step; only step surfaces support looking up the same
        /// surface copy in neighbouring steps and operations.
        /// </summary>
        public class TechnologyStepSurfaceAccessor : SurfaceAccessor
        {
            protected TechnologicalStepSurface Object => (TechnologicalStepSurface)base.Object;

            /// <summary>
            /// Assumes the surface's master object is a TechnologicalStep;
            /// FindSurfaceCopyInOperSteps compares step orders against it.
            /// </summary>
            private TechnologicalStep Step => (TechnologicalStep)Object.MasterObject;

            internal TechnologyStepSurfaceAccessor(ObjectAccessor surface) : base(surface)
            {
            }

            public override DynamicType Наименование => Object.SrfcTxt.Value;

            /// <summary>
            /// A surface without a master step falls back to the base null; otherwise the returned
            /// list wraps whatever copy the search finds, possibly null, and indexing that list
            /// then throws "Поверхность не найдена".
            /// </summary>
            public override SurfaceParametersListAccessor СледЭкземп
            {
                get
                {
                    if (Object.MasterObject != null)
                    {
                        // Down searches later steps and operations for the same surface copy.
                        return new SurfaceParametersListAccessor(FindStepSurfaceCopy(FindDirection.Down), Context);
                    }

                    return base.СледЭкземп;
                }
            }

            public override SurfaceParametersListAccessor ПредЭкземп
            {
                get
                {
                    if (Object.MasterObject != null)
                    {
                        return new SurfaceParametersListAccessor(FindStepSurfaceCopy(FindDirection.Up), Context);
                    }

                    return base.ПредЭкземп;
                }
            }

            /// <summary>
            /// Searches first the rest of the current operation and then the other operations of
            /// the process in the given direction, returning the first matching surface copy or
            /// null.
            /// </summary>
            private TechnologicalStepSurface FindStepSurfaceCopy(FindDirection direction)
            {
                TechnologicalProcess process = ((TechnologicalStep)Object.MasterObject).MasterTechnologyProcess;

                if (process == null)
                    return null;

                TechnologicalOperation oper = ((TechnologicalStep)Object.MasterObject).MasterTechnologyOperation;

                if (oper == null)
                    return null;

                // checkAllSteps is false here because within its own operation only steps on the
                // far side of the current step, by Order, are eligible.
                TechnologicalStepSurface res = FindSurfaceCopyInOperSteps(oper, direction, false);

                // Other operations are scanned only if the current operation yielded nothing and
                // the process has a loaded operation collection.
                if (res == null && process.OperationReferenceInstance != null && process.OperationReferenceInstance.Objects != null)
                {
                    process.OperationReferenceInstance.Objects.Load();


                    IEnumerable<TechnologicalOperation> opers = null;

                    // For Up, operations with a smaller Order are taken and the sequence is
                    // reversed, so the backward search walks it from the end of the collection.
                    if (direction == FindDirection.Up)
                    {
                        opers = process.OperationReferenceInstance.Objects.OfType<TechnologicalOperation>()
                            .Where(to => to.Order < oper.Order)
                            .Reverse();
                    }
                    else
                    {
                        opers = process.OperationReferenceInstance.Objects.OfType<TechnologicalOperation>()
                            .Where(to => to.Order > oper.Order);
                    }

                    // Inside other operations every step is eligible, hence checkAllSteps is true;
                    // the loop stops at the first operation that contains a match.
                    foreach (TechnologicalOperation to in opers)
                    {
                        if ((res = FindSurfaceCopyInOperSteps(to, direction, true)) != null)
                            break;
                    }
                }

                return res;
            }

            /// <summary>
            /// With checkAllSteps false, only steps whose Order is beyond the current step's in the
            /// given direction are searched; with true, all steps of the operation are. Returns the
            /// first matching surface found.
            /// </summary>
            TechnologicalStepSurface FindSurfaceCopyInOperSteps(TechnologicalOperation oper, FindDirection direction, bool checkAllSteps)
            {
                if (oper.StepReferenceInstance != null && oper.StepReferenceInstance.Objects != null)
                {
                    oper.StepReferenceInstance.Objects.Load();

                    IEnumerable<TechnologicalStep> steps = null;

                    // As with operations, the Up case reverses the step sequence so the search
                    // walks backward through it.
                    if (direction == FindDirection.Up)
                    {
                        if (checkAllSteps)
                        {
                            steps = oper.StepReferenceInstance.Objects.OfType<TechnologicalStep>().Reverse();
                        }
                        else
                        {
                            // Example: with the current step at Order 3 and steps ordered 1 to 5,
                            // Up searches steps 2 and then 1, while Down searches 4 and then 5.
                            steps = oper.StepReferenceInstance.Objects.OfType<TechnologicalStep>()
                                .Where(ts => ts.Order < Step.Order)
                                .Reverse();
                        }
                    }
                    else
                    {
                        if (checkAllSteps)
                        {
                            steps = oper.StepReferenceInstance.Objects;
                        }
                        else
                        {
                            steps = oper.StepReferenceInstance.Objects.OfType<TechnologicalStep>().Where(ts => ts.Order > Step.Order);
                        }
                    }

                    // Each step's surfaces are loaded on demand before their copies are compared.
                    foreach (TechnologicalStep ts in steps)
                    {
                        if (ts.StepSurfaceReferenceInstance != null && ts.StepSurfaceReferenceInstance.Objects != null)
                        {
                            ts.StepSurfaceReferenceInstance.Objects.Load();

                            foreach (TechnologicalStepSurface tss in ts.StepSurfaceReferenceInstance.Objects)
                            {
                                // A copy is a different surface object that refers to the same
                                // technological element by Id and has the same copy number and
                                // surface text; surfaces without an element never match.
                                if (tss.TE != null && Object.TE != null && tss != Object && tss.TE.SystemFields.Id == Object.TE.SystemFields.Id
                                    && tss.CopyNmbr.Value == Object.CopyNmbr.Value
                                    && tss.SrfcTxt.Value == Object.SrfcTxt.Value)
                                {
                                    return tss;
                                }
                            }
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Down means later steps and operations, Up means earlier ones.
            /// </summary>
            private enum FindDirection
            {
                Down,
                Up
            }
        }

        /// <summary>
        /// Accessor for a surface owned by the process; it keeps the base null values for the next
        /// and previous copies.
        /// </summary>
        public class TechnologyProcessSurfaceAccessor : SurfaceAccessor
        {
            protected TechnologicalProcessSurface Object => (TechnologicalProcessSurface)base.Object;

            internal TechnologyProcessSurfaceAccessor(ObjectAccessor surface) : base(surface)
            {
            }

            public override DynamicType Наименование => Object.SrfcTxt.Value;
        }

        /// <summary>
        /// Holds a surface that may be null, as when no copy was found, and defers the null check
        /// until a parameter is actually requested.
        /// </summary>
        public class SurfaceParametersListAccessor : MarshalByRefObject
        {
            private ReferenceObject _surface;
            private MacroContext _context;

            internal SurfaceParametersListAccessor(ReferenceObject surface, MacroContext context)
            {
                _surface = surface;
                _context = context;
            }

            /// <summary>
            /// Доступ к параметрам поверхности
            /// </summary>
            /// <param name="parName">Имя параметра</param>
            /// <returns>Параметр</returns>
            /// <exception cref="ArgumentException">Поверхность или параметр не найдены</exception>
            public SurfaceParameterAccessor this[string parName]
            {
                get
                {
                    // Raised on first indexing, so a macro reading СледЭкземп for a surface with
                    // no later copy fails only when it asks for a parameter.
                    if (_surface == null)
                    {
                        throw new ArgumentException("Поверхность не найдена");
                    }

                    // The concrete surface type selects which parameter collection and name key
                    // are used.
                    if (_surface is TechnologicalStepSurface && ((TechnologicalStepSurface)_surface).SurfaceParameters != null)
                    {
                        ((TechnologicalStepSurface)_surface).SurfaceParametersReferenceInstance.Objects.Load();
                        // The first parameter whose name value equals parName exactly is taken;
                        // the as cast yields null for any other object type, which is reported as
                        // not found.
                        var spar = ((TechnologicalStepSurface)_surface).SurfaceParameters.Objects.FirstOrDefault(
                            sp => (string)sp.ParameterValues[TechnologicalStepSurfaceParameter.Keys.Name] == parName) as TechnologicalStepSurfaceParameter;

                        if (spar == null)
                        {
                            throw new ArgumentException($"Параметр '{parName}' не найден");
                        }

                        return SurfaceParameterAccessor.GetAccessor(spar, _context);
                    }

                    // Process surfaces are handled the same way as step surfaces, with their own
                    // parameter type and name key.
                    if (_surface is TechnologicalProcessSurface && ((TechnologicalProcessSurface)_surface).SurfaceParameters != null)
                    {
                        ((TechnologicalProcessSurface)_surface).SurfaceParameters.Objects.Load();
                        var spar = ((TechnologicalProcessSurface)_surface).SurfaceParameters.Objects.FirstOrDefault(
                            sp => (string)sp.ParameterValues[TechnologicalProcessSurfaceParameter.Keys.Name] == parName) as TechnologicalProcessSurfaceParameter;

                        if (spar == null)
                        {
                            throw new ArgumentException($"Параметр '{parName}' не найден");
                        }

                        return SurfaceParameterAccessor.GetAccessor(spar, _context);
                    }

                    // Reached when the surface is of neither supported type or its parameter
                    // collection is null.
                    return null;
                }
            }
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        /// <summary>
        /// Base for surface parameter accessors; subclasses supply the raw nominal text and
        /// override the tolerance, quality grade and roughness values they support, leaving the
        /// others at their empty or zero defaults.
        /// </summary>
        public abstract class SurfaceParameterAccessor : ParameterAccessor
        {
            /// <summary>
            /// Supplies the raw text that Номинал parses into a number.
            /// </summary>
            protected abstract string GetNominal();

            internal SurfaceParameterAccessor(ObjectAccessor parameter)
                : base(parameter)
            {
            }

            /// <summary>
            /// Значение параметра - числовое значение, извлеченное из строкового значения параметра.
            /// </summary>
            public DynamicType Номинал => ParseNominalValue(GetNominal());

            /// <summary>
            /// Извлекает числовое значение из заданной строки. Если строка целиком не является числом, берется первое найденное в ней число.
            /// </summary>
            /// <param name="nominalValue">Входная строка</param>
            static double ParseNominalValue(string nominalValue)
            {
                // Stays 0 for null or whitespace input; a failed TryParse also leaves it 0, so
                // text with no digits gives 0.
                double res = 0;
                
                // A whole-string parse is tried first; the regex extraction runs only when that
                // fails.
                if (!string.IsNullOrWhiteSpace(nominalValue) && !Double.TryParse(nominalValue, out res))
                {
                    // Finds the first run of digits, optionally followed by a separator and more
                    // digits. For example, "M12" fails TryParse, the regex captures "12" and the
                    // result is 12.
                    Match m = System.Text.RegularExpressions.Regex.Match(nominalValue, @"(?<nomenal>[0-9]+([\,|\.][0-9]+)?)",
                        System.Text.RegularExpressions.RegexOptions.ExplicitCapture);

                    if (m != null && m.Success && m.Groups.Count > 0 && m.Groups["nomenal"] != null && m.Groups["nomenal"].Success)
                    {
                        // The captured text has any dot turned into a comma before it is parsed
                        // with the current culture's number format.
                        res = Double.Parse(m.Groups["nomenal"].Value.Replace('.', ','));
                    }
                }

                return res;
            }

            /// <summary>
            /// Значение параметра - строковое значение параметра.
            /// </summary>
            public virtual DynamicType Текст => string.Empty;

            /// <summary>
            /// Допуск параметра.
            /// </summary>
            public virtual DynamicType Допуск => string.Empty;

            /// <summary>
            /// Верхний допуск параметра.
            /// Если записан один верхний допуск, возвращает его,
            /// если записаны верхний и нижний допуск - верхний.
            /// </summary>
            public virtual DynamicType ВерхОткл => 0;

            /// <summary>
            /// Нижний допуск параметра.
            /// Если записан один верхний допуск - ноль.
            /// Если записаны верхний и нижний допуск - нижний.
            /// </summary>
            public virtual DynamicType НижОткл => 0;

            /// <summary>
            /// Квалитет параметра.
            /// Возвращает числовую величину квалитета из
            /// буквенного формата.
            /// </summary>
            public virtual DynamicType Квалитет => 0;

            /// <summary>
            /// Класс точности параметра в шероховатости.
            /// </summary>
            public virtual DynamicType КлассШер => 0;

            /// <summary>
            /// Готовое значение параметра с точностью и допуском.
            /// </summary>
            public virtual DynamicType НоминалДопуск => string.Empty;
            
            /// <summary>
            /// Builds a display string from the nominal, an optional tolerance designation and the
            /// two deviations. For example, (25, "h7", 2, -2) gives "25 h7±2", (25, "", 3, -1)
            /// gives "25&lt;&lt;+3^-1&gt;&gt;", and (25, "", 0, 0) gives just "25".
            /// </summary>
            protected static string MakeNominalToleranceParam(double nominal, string tolerance, double devUp, double devDn)
            {
                string res = nominal.ToString();

                if (!string.IsNullOrEmpty(tolerance))
                {
                    res += " " + tolerance;
                }

                // The ± form is used only for a positive upper deviation with an exactly mirrored
                // lower one; (25, "", -2, 2) fails this test and gives "25<<-2^+2>>".
                if (devUp > 0 && devDn == -devUp)
                {
                    res += "±" + devUp.ToString();
                }
                else if (devUp != 0 || devDn != 0)
                {
                    // Each zero deviation is left out but its slot is kept, so (25, "", 0, -2)
                    // gives "25<<^-2>>".
                    res += "<<";

                    if (devUp != 0)
                    {
                        res += (devUp > 0 ? "+" : "-") + Math.Abs(devUp).ToString();
                    }

                    // Separates the upper deviation from the lower one inside the angle-bracket
                    // pair.
                    res += "^";

                    if (devDn != 0)
                    {
                        res += (devDn > 0 ? "+" : "-") + Math.Abs(devDn).ToString();
                    }

                    res += ">>";
                }

                return res;
            }

            /// <summary>
            /// Mirrors the surface GetAccessor overloads: the static parameter type picks the
            /// concrete accessor, and the context wraps the parameter object.
            /// </summary>
            internal static SurfaceParameterAccessor GetAccessor(TechnologicalProcessSurfaceParameter surfaceParameters, MacroContext context)
            {
                return new TechnologyProcessSurfaceParameterAccessor(context.CreateObject(surfaceParameters));
            }

            internal static SurfaceParameterAccessor GetAccessor(TechnologicalStepSurfaceParameter surfaceParameters, MacroContext context)
            {
                return new TechnologyStepSurfaceParameterAccessor(context.CreateObject(surfaceParameters));
            }
        }

        /// <summary>
        /// Process surface parameters expose the value text, roughness class and quality grade;
        /// Допуск and НоминалДопуск keep the empty base values.
        /// </summary>
        public class TechnologyProcessSurfaceParameterAccessor : SurfaceParameterAccessor
        {
            protected TechnologicalProcessSurfaceParameter Object => (TechnologicalProcessSurfaceParameter)base.Object;

            internal TechnologyProcessSurfaceParameterAccessor(ObjectAccessor surfaceParameters)
                : base(surfaceParameters)
            {
            }

            /// <summary>
            /// The stored value's text is returned unchanged; Номинал does the numeric extraction.
            /// </summary>
            protected override string GetNominal()
            {
                return Object.Value.ToString();
            }

            public override DynamicType Текст => Object.Value.ToString();

            public override DynamicType КлассШер => Object.RoughnessClass;

            public override DynamicType Квалитет => Object.Kvalitet;

            /// <summary>
            /// Converts the stored value with the current culture before formatting; no property of
            /// this class uses this helper.
            /// </summary>
            protected static string MakeNominalToleranceParam(TechnologicalProcessSurfaceParameter tpsp)
            {
                return MakeNominalToleranceParam(tpsp.Value.ToDouble(CultureInfo.CurrentCulture), tpsp.Tolerance, tpsp.DeviationUp, tpsp.DeviationDown);
            }
        }

        /// <summary>
        /// Step surface parameters expose the full set, including tolerance and the combined
        /// nominal with tolerance string.
        /// </summary>
        public class TechnologyStepSurfaceParameterAccessor : SurfaceParameterAccessor
        {
            protected TechnologicalStepSurfaceParameter Object => (TechnologicalStepSurfaceParameter)base.Object;

            internal TechnologyStepSurfaceParameterAccessor(ObjectAccessor surfaceParameters)
                : base(surfaceParameters)
            {
            }

            protected override string GetNominal()
            {
                return Object.Value.ToString();
            }

            public override DynamicType Текст => Object.Value.ToString();

            public override DynamicType Допуск => Object.Tolerance.ToString();

            /// <summary>
            /// Built from the stored value, tolerance and deviations through the static helper
            /// below, which hides the base helper of the same name for the single-argument call.
            /// </summary>
            public override DynamicType НоминалДопуск => MakeNominalToleranceParam(Object);

            public override DynamicType КлассШер => Object.RoughnessClass;

            public override DynamicType Квалитет => Object.Kvalitet;

            /// <summary>
            /// The value is converted with the current culture, so the nominal in the result
            /// follows the culture's number format.
            /// </summary>
            protected static string MakeNominalToleranceParam(TechnologicalStepSurfaceParameter tssp)
            {
                return MakeNominalToleranceParam(tssp.Value.ToDouble(CultureInfo.CurrentCulture), tssp.Tolerance, tssp.DeviationUp, tssp.DeviationDown);
            }
        }

        /// <summary>
        /// Доступ к параметрам перехода в макросах
        /// </summary>
        public class StepParameterAccessor : MarshalByRefObject
        {
            /// <summary>
            /// Stored alongside the step; the indexer below does not use it.
            /// </summary>
            MacroContext _context;
            
            private ITechnologicalStepParametersProvider Step { get; set; }

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="step">Переход, для доступа к его параметрам</param>
            public StepParameterAccessor(ITechnologicalStepParametersProvider step, MacroContext context)
            {
                // Rejects a null step at construction so the indexer can enumerate Step.Parameters
                // without a null check.
                if (step == null)
                {
                    throw new ArgumentNullException("step");
                }

                Step = step;
                _context = context;
            }

            /// <summary>
            /// Доступ к параметрам перехода в макросах
            /// </summary>
            public DynamicType this[string name]
            {
                get
                {
                    // Blank names return a text marker rather than throwing, so a macro's output
                    // shows the problem inline.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return $"[Не указано имя параметра]";
                    }

                    ITechnologicalParameterParametersProvider parameter = null;
                    // A linear scan that keeps the first parameter whose name matches; the
                    // comparison with ignoreCase false is case-sensitive.
                    foreach (ITechnologicalParameterParametersProvider par in Step.Parameters)
                    {
                        if (string.Compare(par.Name, name, false) == 0)
                        {
                            parameter = par;
                            break;
                        }
                    }

                    // Value is read only when the parameter is not being recalculated at the
                    // moment.
                    if (parameter != null && !parameter.Recalculating)
                    {
                        return parameter.Value;
                    }

                    // A parameter that is being recalculated returns a recursion marker instead of
                    // its value, which covers a macro that reads a parameter whose own
                    // recalculation is still in progress.
                    if (parameter != null && parameter.Recalculating)
                    {
                        return $"[Параметр \"{name}\":Рекурсия]";
                    }

                    // Unknown names also produce a text marker containing the name, unlike the
                    // surface accessors, which throw.
                    return $"[Параметр \"{name}\" не найден]";
                }
            }
            /// <summary>
            /// As with the other accessors, a null lease keeps this remoting object alive while
            /// macro code holds it.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
