using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using MEFedMVVM.ViewModelLocator;
using QuadaRo.CustomTradeBar.Applications.ViewModels;
using QuadaRo.Domain.OX;
using QuadaRo.Domain.OX.Managed;
using QuadaRo.Infrastructure.MVVM.Services;
using QuadaRo.Infrastructure.MVVM.Services.Interfaces;

namespace TradeBarHost
{
    /// <summary>
    /// Hosts the trade bar as the platform does: gives the platform stand-in its data, puts it and the
    /// services into the locator's container, loads the view, enters a symbol and prints the bar.
    /// Usage: mono TradeBarHost.exe SYMBOL
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The platform model is filled before it is exported, so its data is already present
            // when the view models are composed.
            OXDataModel platform = new OXDataModel();
            platform.AddAccount("DEMO-1", new[] { "Cash", "Margin" }, new[] { "FIFO", "Average cost" });
            platform.AddAccount("DEMO-2", new[] { "Margin" }, new[] { "FIFO" });
            platform.AddSymbol("MSFT", "Microsoft Corp", "NASDAQ", AssetType.Stock, 1, 1, 410.25, 410.30);
            platform.AddSymbol("7203", "Toyota Motor Corp", "TSE", AssetType.Stock, 100, 1, 2850, 2851);
            platform.AddSymbol("EURUSD", "Euro / US Dollar", "FX", AssetType.Forex, 1000, 0.1, 1.0841, 1.0843);
            platform.StartLookup("MSFT");
            platform.LotSelectionMethods.AddRange(new[] { "FIFO", "LIFO", "Highest cost" });
            platform.LotSelectionListAvailable = true;

            ViewAwareStatus view = new ViewAwareStatus();
            // The three values are registered by contract type before any view model is requested,
            // so imports of these contracts can be satisfied when the view models are created.
            CompositionContainer container = LocatorBootstrapper.EnsureLocatorBootstrapper();
            container.ComposeExportedValue<IOXDataModel>(platform);
            container.ComposeExportedValue<IViewAwareStatus>(view);
            container.ComposeExportedValue<IMessageBoxService>(new MessageBoxService());

            // If no export or several exports match a contract name, the container throws, and the
            // cast fails if the export has another type.
            CustomTradeBarViewModel bar = (CustomTradeBarViewModel)container.GetExportedValue<object>("CustomTradeBarViewModel");
            ShellViewModel shell = (ShellViewModel)container.GetExportedValue<object>("ShellViewModel");
            view.Loaded();
            // With no argument the bar falls back to MSFT; for example, passing EURUSD selects the
            // forex symbol added above.
            bar.Symbol = args.Length > 0 ? args[0] : "MSFT";
            platform.SetPosition(200);

            Console.WriteLine("Symbol:               " + bar.Symbol + " (" + string.Join(", ", bar.SymbolsInfo.Select(s => s.Symbol + " " + s.Desc)) + ")");
            // Enum.GetName returns null for a value outside AssetType, and that null concatenates
            // as an empty string.
            Console.WriteLine("Asset class:          " + Enum.GetName(typeof(AssetType), bar.Order.MarketData.Category.Value) + "; layouts: " + string.Join(", ", shell.Layouts.Select(l => l.Value)));
            Console.WriteLine("Accounts:             " + string.Join(", ", bar.AccountList.Select(a => a.AccountId)) + "; current " + bar.CurrentAccountId);
            Console.WriteLine("Fund sources:         " + string.Join(", ", bar.FundSourceList.Select(f => f.FundSource)) + "; current " + bar.CurrentFundSource);
            Console.WriteLine("Taxation methods:     " + string.Join(", ", bar.TaxationMethodList.Select(t => t.TaxationMethod)) + "; current " + bar.CurrentTaxationMethod);
            // The lot list is printed only when the bar enables it; otherwise the line reads off.
            Console.WriteLine("Lot selection:        " + (bar.EnableLotSelectionMethodList ? string.Join(", ", bar.LotSelectionMethodList.Select(l => l.LotSelectionMethod)) : "off"));
            Console.WriteLine("Quantity increment:   " + bar.QuantityIncrement + (bar.IsLotEnabled ? " lots" : " shares") + ", position " + bar.PositionQuantity);
            Console.WriteLine("Buy / sell enabled:   " + bar.EnableBuyButton + " / " + bar.EnableSellButton);
            // Both commands are queried with a null parameter, so this shows only whether closing
            // the position or cancelling an order is currently allowed.
            Console.WriteLine("Close / cancel:       " + bar.ClosePosition.CanExecute(null) + " / " + bar.CancelOrder.CanExecute(null));
            Console.WriteLine("Reversed colours:     " + bar.IsReversedColor);
        }
    }
}
