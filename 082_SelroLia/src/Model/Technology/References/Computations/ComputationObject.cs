/*
 * Holds a computation entry with name, code and comment, and runs that code either as a flowchart
 * or as C# compiled into a generated macro class. Run first validates under a lock, which rebuilds
 * the cached flowchart manager or text macro whenever the record's version or edit date no longer
 * matches the values stored at the last successful build. It then executes outside the lock. The
 * caches are dropped when the Code parameter changes or when a stand-alone save completes, so the
 * next run rebuilds from current code.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Macros;
using SelroLia.Model.Technology.Macros.Computations;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References.Computations
{
	public class ComputationObject : ComputationsReferenceObject
	{
        /// <summary>
        /// Guards building and validating the cached macros; Run and Compile both take it, so
        /// concurrent first runs build only once.
        /// </summary>
        private readonly object _sync = new object();
        private DynamicMacro _textMacro;
        private FlowchartMacroManager _flowchartMacro;

        /// <summary>
        /// Version and edit date captured after the last successful build; IsCompiled compares them
        /// with SystemFields to detect a stale cache.
        /// </summary>
        private int _compiledVersion;
        private DateTime _compiledEditDate;
        private bool _isFlowchartCode;

        internal ComputationObject(ComputationsReference reference)
            : base(reference)
        {
        }

        public StringParameter Name { get { return (StringParameter) this[FieldKeys.Name]; } } 
        public StringParameter Code { get { return (StringParameter) this[FieldKeys.Code]; } } 
        public StringParameter Comment { get { return (StringParameter) this[FieldKeys.Comment]; } } 

		public object Run(MacroContext context, params object[] parameters)
		{
            // Only validation is locked; the macro itself is invoked after release, so runs may
            // overlap.
            lock (_sync)
            {
                try
                {
                    Validate();
                }
				catch (MacroCompileException)
				{
					throw;
				}
				catch (Exception e)
				{
					throw new MacroCompileException(Name, e);
				}
            }

            try
            {
                if (_isFlowchartCode)
                    return _flowchartMacro.Calculate(context, parameters);
                else
                    return _textMacro.Run(context, "Run", new ComputationRunner(context), parameters);
            }
            catch (MacroException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new MacroInvocationException(Name, e);
            }
		}

        private bool IsCompiled
        {
            get
            {
                // Both the macro's own compiled state and an unchanged version and edit date are
                // required; a mismatch in either forces a rebuild.
                return (_isFlowchartCode ? _flowchartMacro != null && _flowchartMacro.IsCompiled : _textMacro != null && _textMacro.IsCompiled) && _compiledVersion == SystemFields.Version && _compiledEditDate == SystemFields.EditDate;
            }
        }

        private void Validate()
        {
            // The kind is re-detected from Code on each call, so switching code kind picks the
            // matching cache.
            _isFlowchartCode = CodeManager.IsFlowchartCode(Code);
            if (_isFlowchartCode && _flowchartMacro == null)
                _flowchartMacro = new FlowchartMacroManager { AllowThrowOnValidate = true };
           
            if (!IsCompiled)
            {
                if (_isFlowchartCode)
                {
                    _flowchartMacro.Name = Name;
                    _flowchartMacro.Code = Code;

                    // With AllowThrowOnValidate set on creation, flowchart problems surface here
                    // as exceptions, which Run wraps.
                    _flowchartMacro.Validate();
                }
                else
                {
                    var result = Compile();
                    if (result.HasErrors)
                        throw new MacroCompileException(Name, result);
                }

                // Recorded only after a build succeeds; a throw above leaves the old stamps, so
                // the next run retries.
                _compiledVersion = SystemFields.Version;
                _compiledEditDate = SystemFields.EditDate;
            }
        }

        /// <summary> Компилирует текущий код. </summary>
        public CompilationResult Compile()
        {
            lock (_sync)
            {
                if (_textMacro == null)
                {
                    _textMacro = new DynamicMacro();
                }
                else
                {
                    // Reusing an existing macro needs its sources and references cleared first, or
                    // old code would compile alongside the new.
                    _textMacro.SourceCodes.Clear();
                    _textMacro.References.Clear();
                }

                _textMacro.Name = Name;
                _textMacro.SourceCodes.Add(new SourceCode(GetCompiledCode()));
                _textMacro.References.AddRange(new[] { "SelroLia.Model.Technology.dll" });

                return _textMacro.Compile();
            }
        }
        
        /// <summary>
        /// Wraps Code as the body of Run in a Macro class derived from TechnologyMacroProvider,
        /// after storing the runner and parameters.
        /// </summary>
        protected virtual string GetCompiledCode()
        {
            return @"using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Computations;

public class Macro : TechnologyMacroProvider
{
    public Macro(MacroContext context) : base(context) { }
    
    public void Run(ComputationRunner computationRunner, object[] parameters)
    {
        ComputationRunner = computationRunner;
        ComputationParameters = parameters;

        if (ComputationRunner is not null)
            Context.Register(ComputationRunner);
        " + Code + @"
    }
}";
        }

        /// <summary>
        /// The template in GetCompiledCode has 22 lines before the line where Code begins, matching
        /// this value.
        /// </summary>
        public virtual int CodeOffset { get { return 22; } }

        protected override string ToStringBase()
        {
            return Name;
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            // Cache clearing goes through ChangingObject, not this instance, and only for
            // stand-alone changes.
            if (ChangingObject.StandAloneChanging)
                ((ComputationObject)ChangingObject).ClearMacroCache();
        }


        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters(this);
        }

        /// <summary>
        /// Drops the text macro and the flowchart manager so the next run builds the current code.
        /// </summary>
        internal void ClearMacroCache()
        {
           // The text macro is disposed before being released; the flowchart manager is simply
           // dropped.
           if (_textMacro != null)
           {
               _textMacro.Dispose();
               _textMacro = null;
           }
           _flowchartMacro = null;
        }

        private class Parameters : ReferenceObjectParameters
        {
            public Parameters(ComputationObject owner)
                : base(owner)
            {
            }

            protected override void OnParameterChanged(Parameter p, object oldValue)
            {
                // Only a change to the Code field invalidates the cache; name or comment edits
                // keep it.
                if (p.ParameterInfo.Guid == ComputationsReferenceObject.FieldKeys.Code)
                    ((ComputationObject)Object).ClearMacroCache();

                base.OnParameterChanged(p, oldValue);
            }
        }
	}
}
