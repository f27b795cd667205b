/*
 * Tests check that a price ladder built from an order's market data centres on the bid or the ask,
 * follows later changes to that price and stops following after Dispose, and that Sort reorders an
 * ObservableCollection by a key.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using QuadaRo.CustomTradeBar.Applications.ViewModels;
using QuadaRo.Domain.OX.Managed;
using Xunit;

namespace QuadaRo.CustomTradeBar.Applications.Tests
{
    public class PriceListAndSortTests
    {
        [Fact]
        public void PriceLadderCentresOnTheBidOrTheAskAndFollowsIt()
        {
            Order order = new Order();
            order.MarketData.Bid.Value = 10.00;
            order.MarketData.Ask.Value = 20.00;

            PriceListViewModel bid = new PriceListViewModel(true, 3, order);
            PriceListViewModel ask = new PriceListViewModel(false, 3, order);

            // Rounding to two places keeps floating-point error out of the exact array comparison;
            // the five rows step by 0.01 with the quote in the middle.
            Assert.Equal(new[] { 10.02, 10.01, 10.00, 9.99, 9.98 }, bid.Prices.Select(p => Math.Round(p.Price, 2)).ToArray());
            // Bid rows are in range at or above the bid, while ask rows are in range only below
            // the ask.
            Assert.Equal(new[] { true, true, true, false, false }, bid.Prices.Select(p => p.InRange).ToArray());
            Assert.Equal(new[] { false, false, false, true, true }, ask.Prices.Select(p => p.InRange).ToArray());

            order.MarketData.Bid.Value = 11.00;

            Assert.Equal(new[] { 11.02, 11.01, 11.00, 10.99, 10.98 }, bid.Prices.Select(p => Math.Round(p.Price, 2)).ToArray());
            // A bid change leaves the ask ladder centred where it was.
            Assert.Equal(20.00, ask.Prices[2].Price, 6);

            bid.Dispose();
            order.MarketData.Bid.Value = 12.00;

            // After Dispose the ladder keeps its last centre, 11.00, and ignores the 12.00 bid.
            Assert.Equal(11.00, bid.Prices[2].Price, 6);
        }

        [Fact]
        public void SortOrdersTheCollectionInPlace()
        {
            ObservableCollection<string> symbols = new ObservableCollection<string> { "MSFT", "AAPL", "IBM" };

            symbols.Sort(s => s);

            Assert.Equal(new[] { "AAPL", "IBM", "MSFT" }, symbols);
        }
    }
}
