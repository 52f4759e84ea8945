/*
 * Piece-selection computation whose generated Run returns IEnumerable<Объект> instead of void. The
 * supplied code must therefore return or yield those objects. Unlike the base template, it does
 * not register the ComputationRunner in Context.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.Computations
{
	public class PieceSelectComputationObject : ComputationObject
	{
        internal PieceSelectComputationObject(ComputationsReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Code starts at column zero right after the parameter assignments and must produce a
        /// value on every path, or compilation fails.
        /// </summary>
        protected override string GetCompiledCode()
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
    
    public IEnumerable<Объект> Run(ComputationRunner computationRunner, object[] parameters)
    {
        ComputationRunner = computationRunner;
        ComputationParameters = parameters;
" + Code + @"
    }
}";
        }

        /// <summary>
        /// Differs from the base value of 22 because this template is shorter.
        /// </summary>
        public override int CodeOffset { get { return 18; } }
	}
}
