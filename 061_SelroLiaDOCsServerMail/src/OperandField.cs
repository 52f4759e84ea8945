/*
 * Holds a field expression, its table alias and its parameter type; WithAlias reports whether the
 * field text already begins with the alias followed by a dot.
 */
using System;
using SelroLia.DOCs.Data;
namespace SelroLia.DOCs.Server.Mail
{
    public class OperandField
    {
        public OperandField(string field, string alias, ParameterTypeId parameterType)
        {
            Field = field;
            Alias = alias;
            ParameterType = parameterType;
        }

        public string Field;
        public string Alias;
        public ParameterTypeId ParameterType;


        public bool WithAlias
        {
            get 
            {
            // Three quoting forms are accepted. With alias m, "[m].Subject", "\"m\".Subject" and
            // "m.Subject" return true, and "Subject" returns false.
            return Field.StartsWith(String.Format("[{0}].", this.Alias))
            || Field.StartsWith(String.Format("\"{0}\".", this.Alias))
            || Field.StartsWith(String.Format("{0}.", this.Alias));
            }
        }
    }
}
