// Stand-in for the trading platform that hosts the trade bar (QuadaRo.Domain.OX), which cannot be had here.
// IOXDataModel and IOXDataModelEvents hold the calls that the trade bar makes. OXDataModel is a plain
// stand-in of the platform: it holds the accounts, symbols, lot-selection methods, preferences, position and
// buy/sell enablement as its caller gives them, answers each call from that data, and keeps the orders it
// is sent, closes and cancels.
using System;
using System.Collections.Generic;
using System.Linq;
using QuadaRo.Domain.OX.Managed;

namespace QuadaRo.Domain.OX
{
    public interface IOXDataModel
    {
        Order Order { get; }
        CollectionProperty<SimpleClassProperty<string>> Actions { get; }
        CollectionProperty<SimpleClassProperty<string>> OrderTypes { get; }
        CollectionProperty<SimpleClassProperty<string>> Accounts { get; }
        CollectionProperty<SimpleClassProperty<SymbolInfo>> SymbolsInfo { get; }
        SimpleValueProperty<int> ClosePositionState { get; }
        SimpleValueProperty<int> CancelOrderState { get; }

        void StartLookup(string symbol);
        bool IsBuyButtonEnabled();
        bool IsSellButtonEnabled();
        double GetQuantityIncrement(string symbol);
        void GetPreferences(out Preferences preferences);
        void GetFundSources(ref CollectionProperty<SimpleClassProperty<string>> fundSources, string accountId, ref string fundSource);
        void GetTaxationMethods(ref CollectionProperty<SimpleClassProperty<string>> taxationMethods, string accountId, ref string taxationMethod);
        void GetLotSelectionMethods(ref CollectionProperty<SimpleClassProperty<string>> lotSelectionMethods);
        bool IsLotSelectionListEnabled();
        void EnableLotSelectionList(bool enable);
        void SendOrder(out string errorMessage);
        void ClosePosition(out string errorMessage);
        void CancelAllOrders(string symbol, string accountId, string fundSource, string taxationMethod, bool cancelAll, bool showWarning);
    }

    public interface IOXDataModelEvents
    {
        event EventHandler Reset;
        event EventHandler<bool> SellStatusChanged;
        event EventHandler<bool> BuyStatusChanged;
    }

    public class OXDataModel : IOXDataModel, IOXDataModelEvents, IDisposable
    {
        #region Nested types

        private class Account
        {
            public string[] FundSources;
            public string[] TaxationMethods;
        }

        private class Listing
        {
            public SymbolInfo Info;
            public AssetType AssetType;
            public long LotSize;
            public double Increment;
            public double Bid;
            public double Ask;
        }

        public class PlacedOrder
        {
            public string Symbol;
            public string AccountId;
            public OrderAction Action;
            public OrderType Type;
            public int Quantity;
            public string Status;
        }

        #endregion

        #region Fields

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Listing> _listings = new Dictionary<string, Listing>();
        private readonly Preferences _preferences = new Preferences();
        private readonly List<PlacedOrder> _orders = new List<PlacedOrder>();
        private bool _buyEnabled = true;
        private bool _sellEnabled = true;

        #endregion

        #region Constructors

        public OXDataModel()
        {
            Order = new Order();
            Actions = Names(typeof(OrderAction));
            OrderTypes = Names(typeof(OrderType));
            Accounts = new CollectionProperty<SimpleClassProperty<string>>();
            SymbolsInfo = new CollectionProperty<SimpleClassProperty<SymbolInfo>>();
            ClosePositionState = new SimpleValueProperty<int>();
            CancelOrderState = new SimpleValueProperty<int>();
            LotSelectionMethods = new List<string>();

            Order.BuyState.Value = OrderAction.Buy;
            Order.SellState.Value = OrderAction.Sell;
            Order.Symbol.SymbolName.PropertyChanged += (sender, e) => LoadSymbol(Order.Symbol.SymbolName.Value);
        }

        #endregion

        #region Data given by the caller

        public Preferences Preferences
        {
            get { return _preferences; }
        }

        public List<string> LotSelectionMethods { get; private set; }

        public bool LotSelectionListAvailable { get; set; }

        public bool LotSelectionListShown { get; private set; }

        public IList<PlacedOrder> Orders
        {
            get { return _orders; }
        }

        public bool BuyEnabled
        {
            get { return _buyEnabled; }
            set
            {
                _buyEnabled = value;
                EventHandler<bool> handler = BuyStatusChanged;
                if (handler != null)
                    handler(this, value);
            }
        }

        public bool SellEnabled
        {
            get { return _sellEnabled; }
            set
            {
                _sellEnabled = value;
                EventHandler<bool> handler = SellStatusChanged;
                if (handler != null)
                    handler(this, value);
            }
        }

        public void AddAccount(string accountId, string[] fundSources, string[] taxationMethods)
        {
            _accounts[accountId] = new Account { FundSources = fundSources, TaxationMethods = taxationMethods };
            Accounts.Value = Properties(_accounts.Keys);

            if (!Order.BrokerID.HasValue)
                Order.BrokerID.Value = accountId;
        }

        public void AddSymbol(string symbol, string description, string exchange, AssetType assetType, long lotSize, double increment, double bid, double ask)
        {
            SymbolInfo info = new SymbolInfo();
            info.Symbol.Value = symbol;
            info.Description.Value = description;
            info.Exchange.Value = exchange;

            _listings[symbol] = new Listing { Info = info, AssetType = assetType, LotSize = lotSize, Increment = increment, Bid = bid, Ask = ask };
        }

        public void SetPosition(double quantity)
        {
            Order.PositionInfo.QuantityAvailable.Value = quantity;
            Order.PositionInfo.Quantity.Value = quantity;
            ClosePositionState.Enable = quantity != 0;
        }

        /// <summary>
        /// Sets both buttons' enablement at once, as the platform does when the order is reset.
        /// </summary>
        public void ResetOrder(bool buyEnabled, bool sellEnabled)
        {
            _buyEnabled = buyEnabled;
            _sellEnabled = sellEnabled;

            EventHandler handler = Reset;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region IOXDataModel

        public Order Order { get; private set; }
        public CollectionProperty<SimpleClassProperty<string>> Actions { get; private set; }
        public CollectionProperty<SimpleClassProperty<string>> OrderTypes { get; private set; }
        public CollectionProperty<SimpleClassProperty<string>> Accounts { get; private set; }
        public CollectionProperty<SimpleClassProperty<SymbolInfo>> SymbolsInfo { get; private set; }
        public SimpleValueProperty<int> ClosePositionState { get; private set; }
        public SimpleValueProperty<int> CancelOrderState { get; private set; }

        public void StartLookup(string symbol)
        {
            Listing listing;
            if (!_listings.TryGetValue(symbol, out listing) || SymbolsInfo.Value.Any(s => s.Value == listing.Info))
                return;

            List<SimpleClassProperty<SymbolInfo>> symbols = new List<SimpleClassProperty<SymbolInfo>>(SymbolsInfo.Value);
            symbols.Add(new SimpleClassProperty<SymbolInfo> { Value = listing.Info, Enable = true });
            SymbolsInfo.Value = symbols;
        }

        public bool IsBuyButtonEnabled()
        {
            return _buyEnabled;
        }

        public bool IsSellButtonEnabled()
        {
            return _sellEnabled;
        }

        public double GetQuantityIncrement(string symbol)
        {
            Listing listing;
            return _listings.TryGetValue(symbol, out listing) ? listing.Increment * _preferences.QuantityInc : _preferences.QuantityInc;
        }

        public void GetPreferences(out Preferences preferences)
        {
            preferences = _preferences;
        }

        public void GetFundSources(ref CollectionProperty<SimpleClassProperty<string>> fundSources, string accountId, ref string fundSource)
        {
            DeliverAccountChoices(fundSources, accountId, ref fundSource, a => a.FundSources);
        }

        public void GetTaxationMethods(ref CollectionProperty<SimpleClassProperty<string>> taxationMethods, string accountId, ref string taxationMethod)
        {
            DeliverAccountChoices(taxationMethods, accountId, ref taxationMethod, a => a.TaxationMethods);
        }

        public void GetLotSelectionMethods(ref CollectionProperty<SimpleClassProperty<string>> lotSelectionMethods)
        {
            lotSelectionMethods.Value = Properties(LotSelectionMethods);
        }

        public bool IsLotSelectionListEnabled()
        {
            return LotSelectionListAvailable;
        }

        public void EnableLotSelectionList(bool enable)
        {
            LotSelectionListShown = enable;
        }

        public void SendOrder(out string errorMessage)
        {
            errorMessage = null;
            if (!Order.Symbol.SymbolName.HasValue || !Order.BrokerID.HasValue || Order.Quantity.Value <= 0)
            {
                errorMessage = "The order needs a symbol, an account and a quantity";
                return;
            }

            _orders.Add(new PlacedOrder
            {
                Symbol = Order.Symbol.SymbolName.Value,
                AccountId = Order.BrokerID.Value,
                Action = Order.OrderAction.Value,
                Type = Order.OrderType.Value,
                Quantity = Order.Quantity.Value,
                Status = "Working"
            });
            CancelOrderState.Enable = true;
        }

        public void ClosePosition(out string errorMessage)
        {
            errorMessage = null;
            double position = Order.PositionInfo.Quantity.Value;
            if (position == 0)
            {
                errorMessage = "There is no position to close in " + Order.Symbol.SymbolName.Value;
                return;
            }

            _orders.Add(new PlacedOrder
            {
                Symbol = Order.Symbol.SymbolName.Value,
                AccountId = Order.BrokerID.Value,
                Action = position > 0 ? OrderAction.Sell : OrderAction.BuyToCover,
                Type = OrderType.Market,
                Quantity = (int)Math.Abs(position),
                Status = "Filled"
            });
            SetPosition(0);
        }

        public void CancelAllOrders(string symbol, string accountId, string fundSource, string taxationMethod, bool cancelAll, bool showWarning)
        {
            foreach (PlacedOrder order in _orders.Where(o => o.Status == "Working" && o.Symbol == symbol && o.AccountId == accountId))
                order.Status = "Cancelled";

            CancelOrderState.Enable = _orders.Any(o => o.Status == "Working");
        }

        #endregion

        #region IOXDataModelEvents

        public event EventHandler Reset;
        public event EventHandler<bool> SellStatusChanged;
        public event EventHandler<bool> BuyStatusChanged;

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Reset = null;
            SellStatusChanged = null;
            BuyStatusChanged = null;
            IsDisposed = true;
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Private

        private static List<SimpleClassProperty<string>> Properties(IEnumerable<string> values)
        {
            return values.Select(v => new SimpleClassProperty<string> { Value = v, Enable = true }).ToList();
        }

        private static CollectionProperty<SimpleClassProperty<string>> Names(Type enumType)
        {
            return new CollectionProperty<SimpleClassProperty<string>> { Value = Properties(Enum.GetNames(enumType)) };
        }

        /// <summary>
        /// Delivers the account's choices, and its first one when the chosen one is not among them.
        /// </summary>
        private void DeliverAccountChoices(CollectionProperty<SimpleClassProperty<string>> list, string accountId, ref string chosen, Func<Account, string[]> choicesOf)
        {
            Account account;
            if (accountId == null || !_accounts.TryGetValue(accountId, out account))
                return;

            string[] choices = choicesOf(account);
            if (!choices.Contains(chosen))
                chosen = choices.FirstOrDefault();

            list.Value = Properties(choices);
        }

        /// <summary>
        /// Fills the order's symbol and market data when the order's symbol changes, as the platform does.
        /// </summary>
        private void LoadSymbol(string symbol)
        {
            Listing listing;
            if (symbol == null || !_listings.TryGetValue(symbol, out listing))
                return;

            Order.Symbol.LotSize.Value = listing.LotSize;
            Order.Symbol.IsLotsEnabled.Value = listing.LotSize > 1;
            Order.Symbol.Increment.Value = listing.Increment;
            Order.MarketData.Bid.Value = listing.Bid;
            Order.MarketData.Ask.Value = listing.Ask;
            Order.MarketData.Category.Value = (int)listing.AssetType;
        }

        #endregion
    }
}
