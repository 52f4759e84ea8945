/*
 * Reads numbering and display settings from the server's global parameters. The integer settings
 * are fetched by name on first access and cached in static nullable fields for the life of the
 * process. They fall back to fixed defaults when a parameter is missing or is not an integer. The
 * boolean and string settings are looked up by GUID on every access and are not cached.
 */
using System;
using SelroLia.DOCs.Model.References.GlobalParameters;
using static SelroLia.DOCs.Model.ServerGateway;


namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public static class GlobalParameters
    {
        /// <summary>
        /// Names by which GetIntGlobalValue finds the integer parameters; they must match the names
        /// stored on the server.
        /// </summary>
        private static readonly string
            _operationIntervalParamName = "OperationInterval",
            _operationNumberOfDigitsParamName = "OperationNumberOfDigits",
            _stepIntervalParamName = "StepInterval",
            _stepNumberOfDigitsParamName = "StepNumberOfDigits",
            _operationStartNumberParamName = "OperationStartNumber",
            _stepStartNumberParamName = "StepStartNumber",
            _toleranceDisplayFormatParamName = "Формат допусков";

        /// <summary>
        /// Null means not read yet. After the first read, the value or its default is kept even if
        /// the server parameter later changes.
        /// </summary>
        private static int? _operationInterval;
        private static int? _operationNumberOfDigits;
        private static int? _stepInterval;
        private static int? _stepNumberOfDigits;
        private static int? _operationStartNumber;
        private static int? _stepStartNumber;
        private static int? _toleranceDisplayFormat;



        ///<summary>
        /// Получить начальный номер операции
        /// </summary>
        public static int OperationStartNumber
        {
            get
            {
                // Defaults to 5, like the operation interval and both step settings, while the two
                // digit counts default to 3.
                if (_operationStartNumber == null)
                    _operationStartNumber = GetIntGlobalValue(_operationStartNumberParamName, 5);

                return _operationStartNumber.Value;
            }
        }



        ///<summary>
        /// Получить шаг номера операции
        /// </summary>
        public static int OperationInterval
        {
            get
            {
                if (_operationInterval == null)
                    _operationInterval = GetIntGlobalValue(_operationIntervalParamName, 5);

                return _operationInterval.Value;
            }
        }



        ///<summary>
        /// Получить длину номера операции
        /// </summary>
        public static int OperationLength
        {
            get
            {
                if (_operationNumberOfDigits == null)
                    _operationNumberOfDigits = GetIntGlobalValue(_operationNumberOfDigitsParamName, 3);

                return _operationNumberOfDigits.Value;
            }
        }




        ///<summary>
        /// Получить начальный номер рТП
        /// </summary>
        public static int StepStartNumber
        {
            get
            {
                if (_stepStartNumber == null)
                    _stepStartNumber = GetIntGlobalValue(_stepStartNumberParamName, 5);

                return _stepStartNumber.Value;
            }
        }



        ///<summary>
        /// Получить шаг номера рТП
        /// </summary>
        public static int StepInterval
        {
            get
            {
                if (_stepInterval == null)
                    _stepInterval = GetIntGlobalValue(_stepIntervalParamName, 5);

                return _stepInterval.Value;
            }
        }



        ///<summary>
        /// Получить длину номера рТП
        /// </summary>
        public static int StepLength
        {
            get
            {
                if (_stepNumberOfDigits == null)
                    _stepNumberOfDigits = GetIntGlobalValue(_stepNumberOfDigitsParamName, 3);

                return _stepNumberOfDigits.Value;
            }
        }



        ///<summary>
        /// Формат допусков
        /// </summary>
        public static int ToleranceDisplayFormat
        {
            get
            {
                // Defaults to 0 when the parameter is missing or is not an integer.
                if (_toleranceDisplayFormat == null)
                    _toleranceDisplayFormat = GetIntGlobalValue(_toleranceDisplayFormatParamName, 0);

                return _toleranceDisplayFormat.Value;
            }
        }




        /// <summary>
        /// GUIDs of global parameters that the properties below read on every access.
        /// </summary>
        public static class Guids
        {
            public static readonly Guid UseNomenclatureMaterialParamGuid = new Guid("585f4c79-6ecc-4df3-b47d-721e62a81398");
            public static readonly Guid NeedChangeNumberingTypeParamGuid = new Guid("305df834-09d5-4efb-9547-db02ec47de08");
            public static readonly Guid UseLowerCaseInDSEParameterName = new Guid("a168ac57-5b80-4042-9016-e1512f72cdbc");
            public static readonly Guid BreakLinkFromStepToStepText = new Guid("fd66bca8-a8b7-4798-82ae-3e51642d788e");        
        }

        public static bool UseNomenclatureMaterial
        {
            get
            {
                var gp = Connection.References.GlobalParameters.Find(Guids.UseNomenclatureMaterialParamGuid);
                // False when the parameter is missing or is not boolean, so an absent setting
                // behaves as switched off.
                return gp != null && gp.Class.IsBoolean && gp.Value.GetBoolean();
            }
        }

        public static bool NeedChangeNumberingType
        {
            get
            {
                var gp = Connection.References.GlobalParameters.Find(Guids.NeedChangeNumberingTypeParamGuid);
                return gp != null && gp.Class.IsBoolean && gp.Value.GetBoolean();
            }
        }

        public static string BreakLinkFromStepToStepTextTemplate
        {
            get
            {
                var gp = Connection.References.GlobalParameters.Find(Guids.BreakLinkFromStepToStepText);
                // Expects the parameter to exist: the result of Find is used without a null check,
                // and its value is read as a string.
                return gp.Value.GetString();
            }
        }


        /// <summary>
        /// Returns the named parameter's Int32 value only when the parameter exists and its class
        /// is an integer. In every other case it returns defaultValue; for example, an absent
        /// OperationNumberOfDigits gives 3 to OperationLength.
        /// </summary>
        private static int GetIntGlobalValue(string name, int defaultValue = 0)
        {
            var gp = Connection.References.GlobalParameters.Find(name);

            if (gp != null && gp.Class.IsInt)
                return gp.Value.GetInt32();

            return defaultValue;
        }
    }
}
