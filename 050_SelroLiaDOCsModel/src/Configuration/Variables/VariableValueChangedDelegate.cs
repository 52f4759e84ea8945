/*
 * Signals that a variable changed and passes its previous value as oldValue.
 */
namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public delegate void VariableValueChangedDelegate(Variable variable, object oldValue);
}
