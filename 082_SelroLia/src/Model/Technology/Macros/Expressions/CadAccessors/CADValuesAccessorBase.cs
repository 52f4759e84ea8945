/*
 * Base class for accessors that read CAD values. It holds receivers for a technology process, an
 * operation, a step and a piece, all passed in through the internal constructor.
 */
using SelroLia.DOCs.Model;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public abstract class CADValuesAccessorBase : AccessorBase
    {
        /// <summary>
        /// This constructor sets only the connection, so every receiver is left null and derived
        /// code must cope with that.
        /// </summary>
        protected CADValuesAccessorBase(ServerConnection connection) : base(connection)
        {
        }

        internal CADValuesAccessorBase(CADValuesReceiver technologyProcessCADValuesReceiver,
            CADValuesReceiver operationCADValuesReceiver, CADValuesReceiver stepCADValuesReceiver,
            CADValuesReceiver pieceCADValuesReceiver, ServerConnection connection) : base(connection)
        {
            TechnologyProcessSketchValuesReceiver = technologyProcessCADValuesReceiver;
            OperationSketchValuesReceiver = operationCADValuesReceiver;
            StepSketchValuesReceiver = stepCADValuesReceiver;
            PieceSketchValuesReceiver = pieceCADValuesReceiver;
        }

        /// <summary>
        /// These properties are get-only, so their values are fixed once the constructor finishes.
        /// </summary>
        protected CADValuesReceiver StepSketchValuesReceiver { get; }

        protected CADValuesReceiver OperationSketchValuesReceiver { get; }

        protected CADValuesReceiver TechnologyProcessSketchValuesReceiver { get; }

        protected CADValuesReceiver PieceSketchValuesReceiver { get; }

        protected CADValuesReceiver ProductSketchValuesReceiver { get; }
    }
}
