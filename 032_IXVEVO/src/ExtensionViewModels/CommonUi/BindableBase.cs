using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by name or by a property expression.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when the value is equal under default equality.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression names, e.g. () => Title.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            OnPropertyChanged(member?.Member.Name);
        }
    }
}
