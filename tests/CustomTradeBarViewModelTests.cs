/*
 * Checks CustomTradeBarViewModel by driving it against an OXDataModel, a ViewAwareStatus and a
 * MessageBoxService that xUnit builds afresh for each test. Most tests set a value on the bar and
 * then read the platform's Order, or set a value on the Order or the platform and read it back
 * from the bar. These tests depend on the bar following the property-changed and status events
 * raised on the platform side once the view has loaded. The MEF container from LocatorBootstrapper
 * and the process environment outlive a test, so tests that add layout exports or set the
 * environment variable take them back out in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using MEFedMVVM.ViewModelLocator;
using QuadaRo.CustomTradeBar.Applications.ViewModels;
using QuadaRo.Domain.OX;
using QuadaRo.Domain.OX.Managed;
using QuadaRo.Infrastructure.MVVM.Services;
using QuadaRo.Infrastructure.MVVM.Services.Interfaces;
using Xunit;

// The locator's container and the Mediator are process-wide, as in the host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaRo.CustomTradeBar.Applications.Tests
{
    public class CustomTradeBarViewModelTests
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so every test starts from
        /// platform data freshly built by the constructor below.
        /// </summary>
        private readonly OXDataModel _platform = new OXDataModel();
        private readonly ViewAwareStatus _view = new ViewAwareStatus();
        private readonly MessageBoxService _messageBox = new MessageBoxService();

        /// <summary>
        /// A-1 is added first while the order has no broker, so AddAccount makes A-1 the order's
        /// account, and the tests rely on it as the bar's starting account.
        /// </summary>
        public CustomTradeBarViewModelTests()
        {
            _platform.AddAccount("A-1", new[] { "Cash", "Margin" }, new[] { "FIFO", "Average cost" });
            _platform.AddAccount("B-2", new[] { "Short", "Margin" }, new[] { "LIFO" });
            // The lot sizes 1, 100 and 1000, with increments 1, 0.5 and 0.1, give the cases that
            // the quantity tests trace: on the 100-lot symbol, 3 lots become 300 units.
            _platform.AddSymbol("MSFT", "Microsoft Corp", "NASDAQ", AssetType.Stock, 1, 1, 410.25, 410.30);
            _platform.AddSymbol("7203", "Toyota Motor Corp", "TSE", AssetType.Stock, 100, 0.5, 2850, 2851);
            _platform.AddSymbol("EURUSD", "Euro / US Dollar", "FX", AssetType.Forex, 1000, 0.1, 1.0841, 1.0843);
            // Puts the lot-size-1 stock into the platform's SymbolsInfo before the bar starts, so
            // the bar's symbol list begins with one entry.
            _platform.StartLookup("MSFT");
            _platform.LotSelectionMethods.AddRange(new[] { "FIFO", "LIFO" });
            _platform.LotSelectionListAvailable = true;
            // The account test expects the bar to take LIFO from this preference.
            _platform.Preferences.LotSelectionMethod = "LIFO";
        }

        /// <summary>
        /// Builds the bar and then raises the view's loaded event, in that order, because the
        /// commands are expected to exist only after the event; the first test checks this by
        /// finding SendOrder null before it.
        /// </summary>
        private CustomTradeBarViewModel Start()
        {
            CustomTradeBarViewModel bar = new CustomTradeBarViewModel(_view, _messageBox, _platform);
            _view.Loaded();
            return bar;
        }

        /// <summary>
        /// Takes parts added in an earlier batch back out of the container, so one test's exports
        /// are not found by later tests that share the process-wide container.
        /// </summary>
        private static void Remove(CompositionContainer container, IEnumerable<ComposablePart> parts)
        {
            CompositionBatch batch = new CompositionBatch();
            foreach (ComposablePart part in parts)
                batch.RemovePart(part);
            container.Compose(batch);
        }

        [Fact]
        public void StartMakesTheBarFromTheContainerWithThePlatformsListsAndAccount()
        {
            // As in the host, the platform and the services stay in the process-wide container.
            CompositionContainer container = LocatorBootstrapper.EnsureLocatorBootstrapper();
            // Exports these objects by contract type, so the view model's imports of IOXDataModel,
            // IViewAwareStatus and IMessageBoxService resolve to this test's instances.
            container.ComposeExportedValue<IOXDataModel>(_platform);
            container.ComposeExportedValue<IViewAwareStatus>(_view);
            container.ComposeExportedValue<IMessageBoxService>(_messageBox);

            // The view model is exported under its name with object as its contract type, so it is
            // fetched by that name through GetExportedValue<object>.
            CustomTradeBarViewModel bar = (CustomTradeBarViewModel)container.GetExportedValue<object>("CustomTradeBarViewModel");
            Assert.Null(bar.SendOrder);

            _view.Loaded();

            Assert.All(new object[] { bar.SendOrder, bar.SetQuantity, bar.ClosePosition, bar.CancelOrder }, Assert.NotNull);
            Assert.Equal(new[] { "A-1", "B-2" }, bar.AccountList.Select(a => a.AccountId));
            Assert.Equal(new[] { "MSFT Microsoft Corp NASDAQ" }, bar.SymbolsInfo.Select(s => s.Symbol + " " + s.Desc + " " + s.Exch));
            Assert.Equal("A-1", bar.CurrentAccountId);
            Assert.Equal(new[] { "Cash", "Margin" }, bar.FundSourceList.Select(f => f.FundSource));

            // Adding an account replaces the Accounts list, which raises Value and HasValue.
            // Setting BrokerID on the platform side raises Value on that property. The bar is
            // expected to follow both changes without being told.
            _platform.AddAccount("C-3", new[] { "Cash" }, new[] { "FIFO" });
            _platform.Order.BrokerID.Value = "B-2";

            Assert.Equal(new[] { "A-1", "B-2", "C-3" }, bar.AccountList.Select(a => a.AccountId));
            Assert.Equal("B-2", bar.CurrentAccountId);
        }

        [Fact]
        public void SymbolEntryIsTrimmedUpperCasedSetOnTheOrderAndLookedUp()
        {
            CustomTradeBarViewModel bar = Start();

            // The bar is expected to store "EURUSD" and make it the order's symbol name, which
            // makes OXDataModel load that listing. It is also expected to start a lookup that
            // appends EURUSD after the existing entry.
            bar.Symbol = "  eurusd ";

            Assert.Equal("EURUSD", bar.Symbol);
            Assert.Equal("EURUSD", _platform.Order.Symbol.SymbolName.Value);
            Assert.Equal(new[] { "MSFT", "EURUSD" }, bar.SymbolsInfo.Select(s => s.Symbol));
            // The taxation list is A-1's, because A-1 was made the order's account during
            // construction.
            Assert.Equal(new[] { "FIFO", "Average cost" }, bar.TaxationMethodList.Select(t => t.TaxationMethod));
            // GetQuantityIncrement gives the listing's increment times Preferences.QuantityInc:
            // 0.1 × 1 = 0.1, expected here as a decimal.
            Assert.Equal(0.1m, bar.QuantityIncrement);
            Assert.True(bar.EnableBuyButton && bar.EnableSellButton);
        }

        [Fact]
        public void AccountChoiceSetsTheBrokerAndItsListsAndResetsTheFundSource()
        {
            CustomTradeBarViewModel bar = Start();
            // Both A-1 and B-2 offer Margin, yet the test expects "Short" after the switch: the
            // bar should reset the fund source to the new account's first choice rather than keep
            // a value still on offer.
            bar.CurrentFundSource = "Margin";

            bar.CurrentAccountId = "B-2";

            Assert.Equal("B-2", _platform.Order.BrokerID.Value);
            Assert.Equal(new[] { "Short", "Margin" }, bar.FundSourceList.Select(f => f.FundSource));
            Assert.Equal("Short", bar.CurrentFundSource);
            Assert.Equal(new[] { "LIFO" }, bar.TaxationMethodList.Select(t => t.TaxationMethod));
            // LIFO comes from Preferences.LotSelectionMethod, which the constructor set.
            Assert.Equal("LIFO", bar.CurrentLotSelectionMethod);
        }

        [Fact]
        public void FundSourceTurnsTheLotSelectionListOffForCashInAnyLanguage()
        {
            CustomTradeBarViewModel bar = Start();

            // Margin is not cash, so the bar is expected to turn the lot-selection list on and
            // tell the platform through EnableLotSelectionList, which the platform records in
            // LotSelectionListShown. It is also expected to fetch FIFO and LIFO from the platform.
            bar.CurrentFundSource = "Margin";

            Assert.True(bar.EnableLotSelectionMethodList);
            Assert.True(_platform.LotSelectionListShown);
            Assert.Equal(new[] { "FIFO", "LIFO" }, bar.LotSelectionMethodList.Select(l => l.LotSelectionMethod));
            Assert.Equal("Margin", _platform.Order.FundSource.Value);

            // A cash fund source named in another language must still turn the list off and leave
            // it empty.
            bar.CurrentFundSource = "現金";

            Assert.False(bar.EnableLotSelectionMethodList);
            Assert.False(_platform.LotSelectionListShown);
            Assert.Empty(bar.LotSelectionMethodList);
        }

        [Fact]
        public void TaxationAndLotSelectionChoicesReachTheOrder()
        {
            CustomTradeBarViewModel bar = Start();

            bar.CurrentTaxationMethod = "Average cost";
            bar.CurrentLotSelectionMethod = "FIFO";

            Assert.Equal("Average cost", _platform.Order.TaxationMethod.Value);
            Assert.Equal("FIFO", _platform.Order.LotSelectionMethod.Value);
        }

        [Fact]
        public void QuantityInLotsFollowsTheOrderBothWays()
        {
            CustomTradeBarViewModel bar = Start();
            bar.Symbol = "7203";

            // Quantity is counted in lots: at lot size 100, 3 lots become 300 units on the order,
            // and 500 units come back as 5 lots.
            bar.Quantity = 3;
            Assert.Equal(300, _platform.Order.Quantity.Value);

            _platform.Order.Quantity.Value = 500;
            Assert.Equal(5m, bar.Quantity);

            // SetPosition writes both position quantities, and 250 units at lot size 100 read as
            // 2.5 lots. IsLotEnabled is true because LoadSymbol sets it for any lot size above 1.
            _platform.SetPosition(250);
            Assert.Equal(2.5, bar.PositionQuantity);
            Assert.True(bar.IsLotEnabled);
            Assert.Equal(1, bar.DecimalPlaces);

            // QuantityInc raises its own change, so the bar must refresh: 0.5 × 2 = 1.
            _platform.Preferences.QuantityInc = 2;
            Assert.Equal(1m, bar.QuantityIncrement);

            // At lot size 1, the bar's lots and the order's units are the same number.
            bar.Symbol = "MSFT";
            bar.Quantity = 7;
            Assert.Equal(7, _platform.Order.Quantity.Value);
        }

        [Fact]
        public void ClosePositionAndCancelOrdersFollowThePlatformAndShowItsErrors()
        {
            CustomTradeBarViewModel bar = Start();
            bar.Symbol = "MSFT";
            // Both commands start disabled because ClosePositionState and CancelOrderState are
            // created with Enable false.
            Assert.False(bar.ClosePosition.CanExecute(null));
            Assert.False(bar.CancelOrder.CanExecute(null));

            // A nonzero position enables ClosePositionState. Closing a long position of 100
            // records a filled market Sell of 100 and then sets the position to 0, which disables
            // the command again.
            _platform.SetPosition(100);
            Assert.True(bar.ClosePosition.CanExecute(null));
            bar.ClosePosition.Execute(null);

            OXDataModel.PlacedOrder close = _platform.Orders.Single();
            Assert.Equal(new object[] { "MSFT", "A-1", OrderAction.Sell, 100, "Filled" }, new object[] { close.Symbol, close.AccountId, close.Action, close.Quantity, close.Status });
            Assert.False(bar.ClosePosition.CanExecute(null));

            // With no position left, ClosePosition returns an error message, which the bar is
            // expected to pass to the message box.
            bar.ClosePosition.Execute(null);
            Assert.Contains("no position", _messageBox.Errors.Single());

            bool changed = false;
            bar.CancelOrder.CanExecuteChanged += (sender, e) => changed = true;
            // 10 lots at lot size 1 give a quantity of 10, and A-1 is the order's account, so
            // SendOrder records a working order and enables CancelOrderState. The bar must raise
            // CanExecuteChanged from that change.
            bar.Quantity = 10;
            string error;
            _platform.SendOrder(out error);
            Assert.True(changed && bar.CancelOrder.CanExecute(null));

            // CancelAllOrders cancels the working orders of the given symbol and account. It then
            // keeps CancelOrderState enabled only while a working order remains, and here none
            // does.
            bar.CancelOrder.Execute(null);

            Assert.Equal("Cancelled", _platform.Orders.Last().Status);
            Assert.False(bar.CancelOrder.CanExecute(null));
        }

        [Fact]
        public void BuyAndSellStatesRejectTheWrongSideAndEnablementFollowsThePlatform()
        {
            CustomTradeBarViewModel bar = Start();

            // Setting the bar to the other side's action is expected to throw exactly Exception,
            // since xUnit's Assert.Throws does not accept subclasses.
            _platform.Order.BuyState.Value = OrderAction.BuyToCover;
            _platform.Order.SellState.Value = OrderAction.SellShort;

            Assert.Equal(OrderAction.BuyToCover, bar.BuyState);
            Assert.Equal(OrderAction.SellShort, bar.SellState);
            Assert.Throws<Exception>(() => bar.BuyState = OrderAction.Sell);
            Assert.Throws<Exception>(() => bar.SellState = OrderAction.Buy);

            // BuyEnabled and SellEnabled each raise their status event. ResetOrder sets both flags
            // without those events and raises only Reset, so the bar must re-read both buttons on
            // Reset.
            _platform.BuyEnabled = false;
            _platform.SellEnabled = false;
            Assert.False(bar.EnableBuyButton || bar.EnableSellButton);

            _platform.ResetOrder(true, true);
            Assert.True(bar.EnableBuyButton && bar.EnableSellButton);
        }

        [Fact]
        public void HostHandOffsGiveTheOrderBlockOnErrorAndCloseEverything()
        {
            CustomTradeBarViewModel bar = Start();
            GetOrderEventArgs args = new GetOrderEventArgs();

            // The order handed to the host is expected to be the platform's own Order instance,
            // not a copy.
            bar.GetOrder(this, args);
            Assert.Same(_platform.Order, args.Order);

            bool changed = false;
            bar.SendOrder.CanExecuteChanged += (sender, e) => changed = true;
            // An error is expected to change SendOrder's CanExecute and to be kept in
            // ErrorMessage.
            bar.Error(this, new ErrorMessageEventArgs { Error = "Disconnected" });
            Assert.True(changed);
            Assert.Equal("Disconnected", bar.ErrorMessage);

            // Closing is expected to dispose the platform, which drops its event handlers and sets
            // IsDisposed, and to close the view.
            bar.Close(this, EventArgs.Empty);
            Assert.True(_platform.IsDisposed);
            Assert.True(_view.IsClosed);
        }

        [Fact]
        public void LayoutsAreThoseOfTheCurrentAssetClassAndNoneAfterAnError()
        {
            CompositionContainer container = LocatorBootstrapper.EnsureLocatorBootstrapper();
            CompositionBatch batch = new CompositionBatch();
            // Adds a Forex layout and a Stock layout to the shared container and keeps both parts,
            // so that the finally block can remove them.
            ComposablePart[] parts = { batch.AddExport(Layout("fx", "FX ladder", "Forex")), batch.AddExport(Layout("stocks", "Stock bar", "Stock")) };
            container.Compose(batch);
            // The shell comes from the same container as the layouts. Both the shell and the bar
            // are expected to list only the layouts whose AssetClass matches the current symbol's
            // asset type.
            ShellViewModel shell = (ShellViewModel)container.GetExportedValue<object>("ShellViewModel");
            try
            {
                CustomTradeBarViewModel bar = Start();

                // The EURUSD listing is Forex, so LoadSymbol sets the market-data category to
                // AssetType.Forex, and only the "fx" layout should remain.
                bar.Symbol = "EURUSD";

                KeyValuePair<string, string>[] forex = { new KeyValuePair<string, string>("fx", "FX ladder") };
                Assert.Equal(forex, bar.Layouts);
                Assert.Equal(forex, shell.Layouts);

                bar.Error(this, new ErrorMessageEventArgs { Error = "Disconnected" });
                Assert.Empty(bar.Layouts);
            }
            finally
            {
                // Disposing the shell and removing the parts keep this test's layouts out of later
                // tests that use the process-wide container.
                shell.Dispose();
                Remove(container, parts);
            }
        }

        /// <summary>
        /// MEF matches an import by contract name and by the type identity in the metadata, so each
        /// export carries both. Id and DisplayName become the key and value of the layout pairs
        /// compared above, and AssetClass is matched against the symbol. The factory runs only if
        /// the export's value itself is requested.
        /// </summary>
        private static Export Layout(string id, string displayName, string assetClass)
        {
            Dictionary<string, object> metadata = new Dictionary<string, object>
            {
                { CompositionConstants.ExportTypeIdentityMetadataName, "System.Windows.Controls.UserControl" },
                { "Id", id },
                { "DisplayName", displayName },
                { "AssetClass", assetClass }
            };
            return new Export(new ExportDefinition("TradeBarType", metadata), () => new object());
        }

        [Fact]
        public void ColoursAreReversedForTheListedPartnersOnly()
        {
            CustomTradeBarViewModel bar = Start();
            try
            {
                // The same bar is expected to answer differently once the variable changes, so
                // IsReversedColor must read the variable each time it is got. The value 9 is
                // expected to reverse the colours and 4 is not.
                Environment.SetEnvironmentVariable("ORSHR20_PARTNER_ID", "9");
                Assert.True(bar.IsReversedColor);

                Environment.SetEnvironmentVariable("ORSHR20_PARTNER_ID", "4");
                Assert.False(bar.IsReversedColor);
            }
            finally
            {
                // Environment variables belong to the process, so clearing this one keeps it from
                // reaching later tests.
                Environment.SetEnvironmentVariable("ORSHR20_PARTNER_ID", null);
            }
        }
    }
}
