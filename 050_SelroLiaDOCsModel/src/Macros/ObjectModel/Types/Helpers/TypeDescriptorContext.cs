/*
 * Supplies one shared, empty type descriptor context for calls that need one. It exposes no
 * container, instance, property descriptor or services, ignores change notifications and always
 * allows changes.
 */
using System;
using System.ComponentModel;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers
{
    sealed class TypeDescriptorContext : ITypeDescriptorContext
    {
        private TypeDescriptorContext() { }

        /// <summary>
        /// Created once during type initialization; it holds no state, so the one instance serves
        /// every caller.
        /// </summary>
        private static readonly TypeDescriptorContext _instance = new TypeDescriptorContext();

        public static TypeDescriptorContext InstanceContext { get { return _instance; } }


        #region ITypeDescriptorContext Members

        public IContainer Container { get { return null; } }

        public object Instance { get { return null; } }

        public PropertyDescriptor PropertyDescriptor { get { return null; } }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            return null;
        }

        #endregion

        #region ITypeDescriptorContext Members


        public void OnComponentChanged()
        {
        }

        public bool OnComponentChanging()
        {
            //Returns True as we doesn't verify
            return true;
        }

        #endregion
    }
}
