/*
 * Holds a taxation method name and a flag for whether it is enabled, both raising change
 * notification only when their value changes. The collection type is a plain observable list of
 * these items.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class TaxationMethodViewModel : ViewModelBase
    {
        private string _taxationMethod;

        public string TaxationMethod
        {
            get
            {
                return _taxationMethod;
            }
            set
            {
                // String inequality compares contents, so assigning an equal string raises
                // nothing.
                if (_taxationMethod != value)
                {
                    _taxationMethod = value;
                    NotifyPropertyChanged(_taxationMethodArgs);
                }

            }
        }

        private bool _taxationMethodEnabled;

        /// <summary>
        /// The flag is stored and notified separately from the name. Setting it does not touch
        /// TaxationMethod, and setting the name does not touch the flag.
        /// </summary>
        public bool TaxationMethodEnabled
        {
            get
            {
                return _taxationMethodEnabled;
            }
            set
            {
                if (_taxationMethodEnabled != value)
                {
                    _taxationMethodEnabled = value;
                    NotifyPropertyChanged(_taxationMethodEnabledArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _taxationMethodArgs = ObservableHelper.CreateArgs<TaxationMethodViewModel>(x => x.TaxationMethod);
        private static PropertyChangedEventArgs _taxationMethodEnabledArgs = ObservableHelper.CreateArgs<TaxationMethodViewModel>(x => x.TaxationMethodEnabled);
    }

    public class TaxationMethodListViewModel : ObservableCollection<TaxationMethodViewModel>
    {
    }
}
