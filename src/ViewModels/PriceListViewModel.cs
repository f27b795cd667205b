/*
 * Builds a ladder of prices around the current bid or ask of an order and keeps it in step with
 * the market. The constructor fills 2 × range − 1 rows and subscribes to the quoted side's change
 * event. Each later change rewrites the same rows in place. Dispose must be called to remove that
 * subscription.
 */
using System;
using System.Linq.Expressions;
using QuadaRo.Domain.OX.Managed;
using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.ComponentModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class PriceListViewModel : IDisposable
    {
        #region Private Members

        private MarkedPriceCollection _prices = new MarkedPriceCollection();

        const int c_Range = 10;
        int _range = c_Range;

        bool _bid = true;
        double _minmove = 0.01;
        Order _order;
        #endregion

        #region Public Properties

        public MarkedPriceCollection Prices { get { return _prices; } }

        public double Top { get; set; }

        public double Left { get; set; }

        public Double? SelectedPrice { get; set; }

        #endregion

        public PriceListViewModel(bool bid, Order order)
            : this(bid, c_Range, order)
        {
        }

        public PriceListViewModel(bool bid, int range, Order order)
        {
            _range = range;
            _bid = bid;
            _order = order;
            
            double price = _bid ? (double)order.MarketData.Bid : (double)order.MarketData.Ask;
            
            _minmove = 0.01;
            // The first range rows run downward to the quote. With range 10 and a quote of 100,
            // row 0 is 100.09 and row 9 is 100.00. The second loop then adds 99.99 down to 99.91,
            // for 19 rows. A range of 0 or less gives an empty list.
            for (int i = 0; i < _range; i++)
                Prices.Add(new MarkedPrice { Price = price + (_range - i - 1) * _minmove, InRange = bid });
            
            for (int i = 1; i < _range; i++)
                Prices.Add(new MarkedPrice { Price = price - (i * _minmove), InRange = !bid });

            // The handler is attached to whichever side was chosen. Dispose detaches it from the
            // same side, using a delegate equal to this one.
            if (_bid) ((Model)order.MarketData.Bid).PropertyChanged += new PropertyChangedEventHandler(PriceChanged);
            else ((Model)order.MarketData.Ask).PropertyChanged += new PropertyChangedEventHandler(PriceChanged);
        }

        public void Dispose()
        {
            if (_bid) ((Model)_order.MarketData.Bid).PropertyChanged -= new PropertyChangedEventHandler(PriceChanged);
            else ((Model)_order.MarketData.Ask).PropertyChanged -= new PropertyChangedEventHandler(PriceChanged);
        }

        private void PriceChanged(object sender, PropertyChangedEventArgs e)
        {
            SimpleValuePropertyEx<double> sender_simple_value = sender as SimpleValuePropertyEx<double>;
            // Changes whose sender is not a double value property are ignored.
            if (sender_simple_value == null)
                return;

            double last_price = sender_simple_value.Value;
            // Writes by index into the rows built by the constructor, in the same layout. It
            // relies on Prices still holding exactly 2 × range − 1 rows.
            for (int i = 0; i < _range; i++)
            {
                Prices[i].Price = last_price + (_range - i - 1) * _minmove;
                Prices[i].InRange = _bid;
            }

            for (int i = 1; i < _range; i++)
            {
                Prices[_range + i - 1].Price = last_price - (i * _minmove);
                Prices[_range + i - 1].InRange = !_bid;
            }
        }
    }
}
