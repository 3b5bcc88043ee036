// Stands in for the Prism 4 library (Microsoft.Practices.Prism), which no package registry serves.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Microsoft.Practices.Prism.ViewModel
{
    /// <summary>
    /// Base class for view models: raises PropertyChanged with the name of the property that the
    /// lambda reads (() => P or () => this.P).
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression member = (MemberExpression)propertyExpression.Body;

            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
