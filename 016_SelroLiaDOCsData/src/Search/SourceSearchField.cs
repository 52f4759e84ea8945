using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class SourceSearchField : SearchField
    {
        public SourceSearchField()
        {
        }

        /// <summary>
        /// A value by which we should *add* the result of our search
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual double Coefficient { get; set; }

        /// <summary>
        /// A value by which we should *multiply* the result of our search
        /// </summary>
        [DataMember(Order = 201, EmitDefaultValue = false)]
        public virtual double Factor { get; set; }

        /// <summary>
        /// Factor wraps the base text before Coefficient is appended. For example, Factor 2 and
        /// Coefficient 1 give "(x)*2.000 + 1.000". Zero in either means it is not shown.
        /// </summary>
        public override string ToString()
        {
            var text = base.ToString();

            if (Factor != 0)
            {
                text = $"({text})*{Factor:f3}";
            }

            if (Coefficient != 0)
            {
                text += $" + {Coefficient:f3}";
            }

            return text;
        }
    }
}
