/*
 * Holds one lot selection method name as a bindable view model. The list type is a plain
 * observable collection of these items, with nothing added.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class LotSelectionMethodViewModel : ViewModelBase
    {
        private string _lotSelectionMethod;

        public string LotSelectionMethod
        {
            get
            {
                return _lotSelectionMethod;
            }
            set
            {
                // String inequality compares contents, so assigning an equal string, or null over
                // null, leaves the field alone and raises no notification.
                if (_lotSelectionMethod != value)
                {
                    _lotSelectionMethod = value;
                    NotifyPropertyChanged(_lotSelectionMethodArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _lotSelectionMethodArgs = ObservableHelper.CreateArgs<LotSelectionMethodViewModel>(x => x.LotSelectionMethod);
    }

    public class LotSelectionMethodListViewModel : ObservableCollection<LotSelectionMethodViewModel>
    {
    }
}
