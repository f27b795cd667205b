// Stand-in for the platform's order-entry model QuadaRo.Domain.OX.Managed, which the host owns and which
// cannot be had here: only the members that the trade bar calls. A property raises its change with itself
// as the sender ("Value", "Enable"); a collection raises "HasValue" each time the platform delivers it.
using System.Collections.Generic;
using System.ComponentModel;

namespace QuadaRo.Domain.OX.Managed
{
    #region Enums

    public enum OrderAction
    {
        Buy,
        Sell,
        SellShort,
        BuyToCover
    }

    public enum OrderType
    {
        Market,
        Limit,
        Stop
    }

    public enum AutoPrice
    {
        None,
        Last,
        MarketLast,
        LastCloseOfDay,
        Index,
        PrevClose,
        Close,
        Settlement,
        MarketClosePrice,
        MarketIndex
    }

    public enum AssetType
    {
        Stock,
        Option,
        Future,
        Forex
    }

    public enum SymbolAttribute
    {
        IsATSCompatible = 1
    }

    #endregion

    #region Properties

    public class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SimpleValueProperty<T> : Model
    {
        private T _value;
        private bool _hasValue;
        private bool _enable;

        public T Value
        {
            get { return _value; }
            set
            {
                if (_hasValue && EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                _value = value;
                _hasValue = value != null;
                NotifyPropertyChanged("Value");
            }
        }

        public bool HasValue
        {
            get { return _hasValue; }
        }

        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }

        public static explicit operator T(SimpleValueProperty<T> property)
        {
            return property.Value;
        }
    }

    public class SimpleValuePropertyEx<T> : SimpleValueProperty<T>
    {
        public string StringValue
        {
            get { return HasValue ? Value.ToString() : string.Empty; }
        }
    }

    public class SimpleClassProperty<T> : SimpleValueProperty<T> where T : class
    {
    }

    public class CollectionProperty<T> : Model
    {
        private List<T> _value = new List<T>();
        private bool _hasValue;

        public List<T> Value
        {
            get { return _value; }
            set
            {
                _value = value ?? new List<T>();
                _hasValue = value != null;
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("HasValue");
            }
        }

        public bool HasValue
        {
            get { return _hasValue; }
        }

        public T this[int index]
        {
            get { return _value[index]; }
        }

        public void Clear()
        {
            _value = new List<T>();
            _hasValue = false;
        }
    }

    #endregion

    #region Order

    public class Order
    {
        public Order()
        {
            Symbol = new OrderSymbol();
            MarketData = new MarketData();
            PositionInfo = new PositionInfo();
            Quantity = new SimpleValueProperty<int>();
            OrderType = new SimpleValueProperty<OrderType>();
            OrderAction = new SimpleValueProperty<OrderAction>();
            BuyState = new SimpleValueProperty<OrderAction>();
            SellState = new SimpleValueProperty<OrderAction>();
            BrokerID = new SimpleClassProperty<string>();
            FundSource = new SimpleClassProperty<string>();
            TaxationMethod = new SimpleClassProperty<string>();
            LotSelectionMethod = new SimpleClassProperty<string>();
            AdvancedOptions = new SimpleClassProperty<string>();
            ProtectionPrice = new SimpleValueProperty<double>();
            LimitPrice = new SimpleClassProperty<Price> { Value = new Price() };
        }

        public OrderSymbol Symbol { get; private set; }
        public MarketData MarketData { get; private set; }
        public PositionInfo PositionInfo { get; private set; }
        public SimpleValueProperty<int> Quantity { get; private set; }
        public SimpleValueProperty<OrderType> OrderType { get; private set; }
        public SimpleValueProperty<OrderAction> OrderAction { get; private set; }
        public SimpleValueProperty<OrderAction> BuyState { get; private set; }
        public SimpleValueProperty<OrderAction> SellState { get; private set; }
        public SimpleClassProperty<string> BrokerID { get; private set; }
        public SimpleClassProperty<string> FundSource { get; private set; }
        public SimpleClassProperty<string> TaxationMethod { get; private set; }
        public SimpleClassProperty<string> LotSelectionMethod { get; private set; }
        public SimpleClassProperty<string> AdvancedOptions { get; private set; }
        public SimpleValueProperty<double> ProtectionPrice { get; private set; }
        public SimpleClassProperty<Price> LimitPrice { get; private set; }
    }

    /// <summary>
    /// The order's symbol; raises "SymbolName" when the symbol's name changes.
    /// </summary>
    public class OrderSymbol : Model
    {
        public OrderSymbol()
        {
            SymbolName = new SimpleClassProperty<string>();
            IsLotsEnabled = new SimpleValueProperty<bool>();
            LotSize = new SimpleValueProperty<long>();
            Increment = new SimpleValueProperty<double>();
            CustomSymbolAttribute = new SimpleValueProperty<int>();

            SymbolName.PropertyChanged += (sender, e) => NotifyPropertyChanged("SymbolName");
        }

        public SimpleClassProperty<string> SymbolName { get; private set; }
        public SimpleValueProperty<bool> IsLotsEnabled { get; private set; }
        public SimpleValueProperty<long> LotSize { get; private set; }
        public SimpleValueProperty<double> Increment { get; private set; }
        public SimpleValueProperty<int> CustomSymbolAttribute { get; private set; }
    }

    public class MarketData
    {
        public MarketData()
        {
            Bid = new SimpleValuePropertyEx<double>();
            Ask = new SimpleValuePropertyEx<double>();
            Category = new SimpleValueProperty<int>();
        }

        public SimpleValuePropertyEx<double> Bid { get; private set; }
        public SimpleValuePropertyEx<double> Ask { get; private set; }
        public SimpleValueProperty<int> Category { get; private set; }
    }

    public class PositionInfo
    {
        public PositionInfo()
        {
            Quantity = new SimpleValueProperty<double>();
            QuantityAvailable = new SimpleValueProperty<double>();
        }

        public SimpleValueProperty<double> Quantity { get; private set; }
        public SimpleValueProperty<double> QuantityAvailable { get; private set; }
    }

    public class Price
    {
        public AutoPrice PriceType { get; set; }
        public double Value { get; set; }
    }

    #endregion

    #region Symbols and preferences

    public class SymbolInfo
    {
        public SymbolInfo()
        {
            Symbol = new SimpleClassProperty<string>();
            Description = new SimpleClassProperty<string>();
            Exchange = new SimpleClassProperty<string>();
        }

        public SimpleClassProperty<string> Symbol { get; private set; }
        public SimpleClassProperty<string> Description { get; private set; }
        public SimpleClassProperty<string> Exchange { get; private set; }
    }

    public class Preferences : Model
    {
        private double _quantityInc = 1;

        public string LotSelectionMethod { get; set; }

        public bool ShowCancelAllWarning { get; set; }

        public double QuantityInc
        {
            get { return _quantityInc; }
            set
            {
                if (_quantityInc != value)
                {
                    _quantityInc = value;
                    NotifyPropertyChanged("QuantityInc");
                }
            }
        }
    }

    #endregion
}
