/*
 * Holds one symbol with its description and exchange as bindable fields, each raising change
 * notification only when its value changes. The collection type is a plain observable list of
 * these items.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class SymbolsInfoViewModelBase : ViewModelBase
    {
        private string _symbol;

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    NotifyPropertyChanged(_symbolArgs);
                }
            }
        }

        private string _desc;

        public string Desc
        {
            get { return _desc; }
            set
            {
                if (_desc != value)
                {
                    _desc = value;
                    NotifyPropertyChanged(_descArgs);
                }
            }
        }

        private string _exch;

        public string Exch
        {
            get { return _exch; }
            set
            {
                if (_exch != value)
                {
                    _exch = value;
                    NotifyPropertyChanged(_exchArgs);
                }
            }
        }

        #region ToString methods

        /// <summary>
        /// Returns the symbol alone, so anything that turns an item into text shows its symbol.
        /// While the symbol is unset this returns null.
        /// </summary>
        public override string ToString()
        {
            return _symbol;
        }

        #endregion

        /// <summary>
        /// All three args are static and built once for the base type, and every setter reuses its
        /// own field.
        /// </summary>
        private static PropertyChangedEventArgs _symbolArgs = ObservableHelper.CreateArgs<SymbolsInfoViewModelBase>(x => x.Symbol);
        private static PropertyChangedEventArgs _descArgs = ObservableHelper.CreateArgs<SymbolsInfoViewModelBase>(x => x.Desc);
        private static PropertyChangedEventArgs _exchArgs = ObservableHelper.CreateArgs<SymbolsInfoViewModelBase>(x => x.Exch);
    }

    public class SymbolsInfoViewModel : ObservableCollection<SymbolsInfoViewModelBase>
    {
    }
}
