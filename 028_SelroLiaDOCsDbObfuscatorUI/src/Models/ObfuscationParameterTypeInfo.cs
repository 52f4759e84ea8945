/*
 * Pairs a parameter type with a flag saying whether it is excluded, and raises change
 * notifications for bindings when either value changes.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DbObfuscatorUI.Common;

namespace SelroLia.DOCs.DbObfuscatorUI.Models
{
	public class ObfuscationParameterTypeInfo : PropertyChangedBase
	{
        #region fields
        private bool _isExcluded;
		private ParameterTypeId _parameterTypeId;
		#endregion

		#region properties
		public bool IsExcluded
		{
			get => _isExcluded;
			// Notifies only on a real change, so setting the same value again raises nothing.
			set
			{
				if (_isExcluded != value)
				{
					_isExcluded = value;
					OnPropertyChanged(nameof(IsExcluded));
                }
			}
		}

        public ParameterTypeId ParameterTypeId
        {
			get => _parameterTypeId;
			set
			{
				if (_parameterTypeId != value)
				{
					_parameterTypeId = value;
					OnPropertyChanged(nameof(ParameterTypeId));
				}
			}
		}
        #endregion

        #region ctor
        /// <summary>
        /// Goes through the setters, so passing false for isExcluded raises no notification because
        /// it equals the default.
        /// </summary>
        public ObfuscationParameterTypeInfo(ParameterTypeId parameterTypeId, bool isExcluded)
        {
            ParameterTypeId = parameterTypeId;
            IsExcluded = isExcluded;
        }
        #endregion
    }
}
