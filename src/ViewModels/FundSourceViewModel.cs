/*
 * Holds one fund source name as a bindable view model and raises change notification only when the
 * name really changes. The empty collection type gives lists of these a named type of their own.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class FundSourceViewModel : ViewModelBase
    {
        private string _fundSource;

        public string FundSource
        {
            get
            {
                return _fundSource;
            }
            set
            {
                if (_fundSource != value)
                {
                    _fundSource = value;
                    NotifyPropertyChanged(_fundSourceArgs);
                }
            }
        }

        /// <summary>
        /// Built once for the type from the property expression when the class is first used, then
        /// reused by every setter call, so a change allocates no new event args.
        /// </summary>
        private static PropertyChangedEventArgs _fundSourceArgs = ObservableHelper.CreateArgs<FundSourceViewModel>(x => x.FundSource);
    }

    public class FundSourceListViewModel : ObservableCollection<FundSourceViewModel>
    {
    }
}
