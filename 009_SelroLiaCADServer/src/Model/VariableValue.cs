using System;

namespace SelroLia.CAD.Server.Model
{
    /// <summary>
    /// A document variable: a name starting with '$' holds text, any other name a number.
    /// </summary>
    public class VariableValue
    {
        public VariableValue( String name, Object value )
        {
            Name = name;
            Value = value;
        }

        public String Name { get; private set; }

        public Object Value { get; set; }
    }
}
