/*
 * Represents one row of a price ladder: a price and a flag saying which side of the current price
 * the row is on, and both raise change notification. PriceListViewModel rewrites existing rows in
 * place when the market moves, so bound rows update while the collection itself keeps the same
 * items.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class MarkedPrice : ViewModelBase
    {
        private double _price;
        private bool _inRange;

        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                // NaN never equals itself, so assigning NaN notifies on every assignment, even
                // when the price is already NaN.
                if (_price != value)
                {
                    _price = value;
                    NotifyPropertyChanged(_priceArgs);
                }
            }
        }

        public bool InRange
        {
            get
            {
                return _inRange;
            }
            set
            {
                if (_inRange != value)
                {
                    _inRange = value;
                    NotifyPropertyChanged(_InRangeArgs);
                }
            }
        }

        /// <summary>
        /// Both args are static and built once for the type, and each setter reuses its own field.
        /// </summary>
        private static PropertyChangedEventArgs _priceArgs = ObservableHelper.CreateArgs<MarkedPrice>(x => x.Price);
        private static PropertyChangedEventArgs _InRangeArgs = ObservableHelper.CreateArgs<MarkedPrice>(x => x.InRange);
    }

    public class MarkedPriceCollection : ObservableCollection<MarkedPrice> {}
}
