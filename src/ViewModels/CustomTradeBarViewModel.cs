/*
 * Turns a shared order model into bindable state and commands for a trade bar view, and is
 * exported as a non-shared MEF view model. The constructor takes the model's Order and its
 * collections, subscribes to PropertyChanged on each part, and builds the child list view models.
 * It then syncs the initial account and symbol. Setters write each choice back into Order and set
 * off a chain of refreshes: the account refreshes fund sources, taxation methods and the
 * lot-selection method, and the fund source refreshes the lot-selection list, taxation methods and
 * the sell button. The commands are created only when the view loads. They read the clicked
 * element's settings through Properties.PropertyBag, fill in Order, then call the model to send,
 * close or cancel. Quantities appear in lots when the symbol has lots enabled and are converted to
 * units with LotSize.
 */
#region QuadaRo Namespaces
using EntrySymbol = QuadaRo.Domain.OX.Managed.SymbolInfo;
using Order = QuadaRo.Domain.OX.Managed.Order;
using OrderAction = QuadaRo.Domain.OX.Managed.OrderAction;
using OrderType = QuadaRo.Domain.OX.Managed.OrderType;
using OXModel = QuadaRo.Domain.OX.Managed.Model;
using Preferences = QuadaRo.Domain.OX.Managed.Preferences;
using QuadaRo.Domain.OX;
using QuadaRo.Domain.OX.Managed;
using QuadaRo.Infrastructure.MVVM.Services.Interfaces;
#endregion

#region BCL Namespaces
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
#endregion

#region Custom Namespaces
using MEFedMVVM.Common;
using MEFedMVVM.ViewModelLocator;

using QuadaRo.CustomTradeBar.Applications.Properties;
using QuadaRo.Infrastructure.MVVM.Commands;
using QuadaRo.Infrastructure.MVVM.Messaging;
using QuadaRo.Infrastructure.MVVM.ViewModels;
#endregion

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    /// <summary>
    /// Custom Trade Bar ViewModel.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("CustomTradeBarViewModel")]
    public class CustomTradeBarViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Set at the end of ViewAwareStatusService_ViewLoaded. The Quantity and ErrorMessage
        /// setters check it before touching SendOrder, because the commands do not exist until the
        /// view has loaded.
        /// </summary>
        private bool _isLoaded = false;
        #region Commands
        /// <summary>
        /// All four commands stay null until the view loads, so the model-event handlers null-check
        /// them before calling RaiseCanExecuteChanged.
        /// </summary>
        private SimpleCommand<object, object> _sendOrder;
        private SimpleCommand<object, object> _setQuantity;
        private SimpleCommand<object, object> _closePosition;
        private SimpleCommand<object, object> _cancelOrder;
        #endregion

        #region services
        private IViewAwareStatus _viewAwareStatusService;
        private IUIVisualizerServiceEx _uiVisualizer;
        private IMessageBoxService _messageBoxService;
        #endregion

        #region Model data
        /// <summary>
        /// Taken in the constructor and set to null in OnDispose, but only when the model also
        /// implements IDisposable.
        /// </summary>
        private IOXDataModel _modelInterface;
        /// <summary>
        /// The model's live Order. Every setter below writes through to its sub-properties, and
        /// GetOrder hands this same instance out.
        /// </summary>
        private Order _order;
        /// <summary>
        /// Displayed quantity, in lots when Order.Symbol.IsLotsEnabled and in units otherwise.
        /// Order.Quantity always holds units, and the Quantity setter and
        /// OrderQuantityPropertyChanged convert between the two.
        /// </summary>
        private decimal _quantity;
        private string _symbol;
        private decimal _quantityIncrement;
        /// <summary>
        /// Position size in lots or units, using the same rule as _quantity, and updated only from
        /// PositionQuantity_PropertyChanged.
        /// </summary>
        private double _dPositionQuantity;

        /// <summary>
        /// These four collections come from the model and are not copies. CanSendOrder indexes
        /// _actions and _orderTypes by the integer value of OrderAction and OrderType.
        /// </summary>
        private CollectionProperty<SimpleClassProperty<string>> _actions;
        private CollectionProperty<SimpleClassProperty<string>> _orderTypes;
        private CollectionProperty<SimpleClassProperty<string>> _accounts;
        private CollectionProperty<SimpleClassProperty<SymbolInfo>> _symbolsInfo;
        /// <summary>
        /// Filled through an out parameter in the constructor and again on each account change. Its
        /// QuantityInc, LotSelectionMethod and ShowCancelAllWarning values feed the increment, the
        /// lot-method default and the cancel call.
        /// </summary>
        private Preferences _preferences;

        /// <summary>
        /// Only the Enable flag of each is read, by CanClosePosition and CanCancelOrder. Their
        /// PropertyChanged events re-query the matching command.
        /// </summary>
        private SimpleValueProperty<int> _closeState;
        private SimpleValueProperty<int> _cancelState;

        /// <summary>
        /// Child list view models that ManageAccounts and ManageSymbolsList clear and rebuild
        /// whenever the model's collections change.
        /// </summary>
        private AccountListViewModel _accountListViewModel;
        private SymbolsInfoViewModel _symbolsInfoViewModel;
        /// <summary>
        /// Holds the broker ID shown in the UI. ManageAccounts resets it directly to empty,
        /// bypassing the setter, so that the next assignment always runs the full refresh.
        /// </summary>
        private string _currentAccountId;
        private string _currentSelectedSymbol;

        private string _errorMessage;

        /// <summary>
        /// Copied from Order.BuyState and Order.SellState. ExecuteSendOrder uses them as the actual
        /// order action for forex orders, instead of the action the button carries.
        /// </summary>
        private OrderAction _buyState;
        private OrderAction _sellState;
        private int _decimalPlaces;

        private bool _bIsLotEnabled;

        /// <summary>
        /// Created in the constructor rather than taken from the model. GetFundSources passes it by
        /// ref for the model to fill, and ManageFundSources turns it into FundSourceList.
        /// </summary>
        private CollectionProperty<SimpleClassProperty<string>> _fundSources;
        private FundSourceListViewModel _fundSourceListViewModel;
        private string _currentFundSource;

        /// <summary>
        /// Filled by the model through GetTaxationMethods and turned into TaxationMethodList by
        /// ManageTaxationMethods.
        /// </summary>
        private CollectionProperty<SimpleClassProperty<string>> _taxationMethods;
        private TaxationMethodListViewModel _taxationMethodListViewModel;
        private string _currentTaxationMethod;

        /// <summary>
        /// Filled by the model through GetLotSelectionMethods. The list is shown only when the
        /// model allows it and the fund source is not one of the cash strings.
        /// </summary>
        private CollectionProperty<SimpleClassProperty<string>> _lotSelectionMethods;
        private LotSelectionMethodListViewModel _lotSelectionMethodListViewModel;
        private string _currentLotSelectionMethod;
        private bool _enableLotSelectionMethodList;

        /// <summary>
        /// Bound to the buy and sell buttons, and refreshed from the model after reset and status
        /// events and after changes to symbol, fund source or taxation method.
        /// </summary>
        private bool _enableSellButton;
        private bool _enableBuyButton;

        #endregion

        #region View

        /// <summary>
        /// The model cast to the events interface. It is null when the model does not implement it,
        /// and in that case the Reset, BuyStatusChanged and SellStatusChanged handlers are never
        /// attached.
        /// </summary>
        private IOXDataModelEvents orderEvents_;
        /// <summary>
        /// Name of the AssetType member that matches Order.MarketData.Category, or empty when there
        /// is no match. UpdateLayouts uses it to filter layouts.
        /// </summary>
        private string _currentAssetClass;
        /// <summary>
        /// List of (Id, DisplayName) pairs. The Layouts getter refills the same instance on every
        /// read.
        /// </summary>
        private List<KeyValuePair<string, string>> _layouts;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// The order of the steps matters. Order has to be set before SubscribeToEvents reads its
        /// parts. The three local collections have to exist before SubscribeToEvents casts them.
        /// The child list view models have to exist before ManageAccounts and ManageSymbolsList
        /// call Clear on them.
        /// </summary>
        [ImportingConstructor]
        public CustomTradeBarViewModel(IViewAwareStatus viewAwareStatusService, IMessageBoxService messageBoxService, IOXDataModel modelInterface)
        {
            _viewAwareStatusService = viewAwareStatusService;
            _messageBoxService = messageBoxService;
            _modelInterface = modelInterface;
            orderEvents_ = modelInterface as IOXDataModelEvents;

            Order = _modelInterface.Order;
            _actions = _modelInterface.Actions;
            _orderTypes = _modelInterface.OrderTypes;
            _accounts = _modelInterface.Accounts;
            _symbolsInfo = _modelInterface.SymbolsInfo;
            _closeState = _modelInterface.ClosePositionState;
            _cancelState = _modelInterface.CancelOrderState;
            // Takes a first snapshot of the preferences. SubscribeToEvents attaches
            // Preferences_PropertyChanged to this instance.
            _modelInterface.GetPreferences(out _preferences);

            // These three lists start empty. They fill only after an account or fund source is
            // chosen and the model is asked for them.
            _fundSources = new CollectionProperty<SimpleClassProperty<string>>();
            _taxationMethods = new CollectionProperty<SimpleClassProperty<string>>();
            _lotSelectionMethods = new CollectionProperty<SimpleClassProperty<string>>();
            // Each assignment goes through a setter that raises a notification, under the
            // view-model name rather than the property name.
            AccountList = new AccountListViewModel();
            SymbolsInfo = new SymbolsInfoViewModel();
            FundSourceList = new FundSourceListViewModel();
            TaxationMethodList = new TaxationMethodListViewModel();
            LotSelectionMethodList = new LotSelectionMethodListViewModel();
            // Assigned through the private setter, which stores the list only when it is a
            // different instance.
            Layouts = new List<KeyValuePair<string, string>>();

            // Subscribing before the initial sync below means any model change raised during that
            // sync is mirrored too.
            SubscribeToEvents();
            if (orderEvents_ != null)
            {
                orderEvents_.Reset += OnReset;
                orderEvents_.SellStatusChanged += OnSellStatusChanged;
                orderEvents_.BuyStatusChanged += OnBuyStatusChanged;
            }

            // These casts go through the setters, which throw when Order reports a sell-side buy
            // state or a buy-side sell state.
            BuyState = (OrderAction)Order.BuyState;
            SellState = (OrderAction)Order.SellState;
            // When Order already has a broker ID, this sets CurrentAccountId, which loads fund
            // sources, taxation methods and the lot-selection method before the view appears.
            ManageAccounts(_accounts);
            ManageSymbolsList(_symbolsInfo);
        }

        #region Serialization
        #endregion
        #endregion

        #region Properties
        #region Public
        /// <summary>
        /// Mirrors Order.Symbol.IsLotsEnabled, and is set only by IsLotsEnabledPropertyChanged.
        /// </summary>
        public bool IsLotEnabled
        {
            get { return _bIsLotEnabled; }
            private set
            {
                if (_bIsLotEnabled != value)
                {
                    _bIsLotEnabled = value;
                    base.NotifyPropertyChanged("IsLotEnabled");
                }
            }
        }

        /// <summary>
        /// Number of fractional digits in the symbol's increment, capped at 7 by GetDecimalPlaces,
        /// for formatting in the view.
        /// </summary>
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            private set
            {
                if (_decimalPlaces != value)
                {
                    _decimalPlaces = value;
                    base.NotifyPropertyChanged("DecimalPlaces");
                }
            }
        }

        public IntPtr ParentHandle { get; set; }

        /// <summary>
        /// Notifies on every assignment, with no equality check.
        /// </summary>
        public Order Order
        {
            get { return _order; }
            private set
            {
                _order = value;
                base.NotifyPropertyChanged("Order");
            }
        }

        /// <summary>
        /// Values above int.MaxValue are ignored, because the value ends up as an int in
        /// Order.Quantity. For example, with lots enabled and LotSize 100, setting 2.5 writes 250
        /// units; with lots off, 10.7 is truncated to 10.
        /// </summary>
        public decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if ((_quantity == value) || (value > int.MaxValue)) return;

                _quantity = value;

                base.NotifyPropertyChanged("Quantity");
                if ((bool)Order.Symbol.IsLotsEnabled)
                {
                    // The write is skipped when Order.Quantity already equals this lot count.
                    // Writing anyway would fire OrderQuantityPropertyChanged, which sets Quantity
                    // again.
                    if (((decimal)((int)(Order.Quantity)) / (long)Order.Symbol.LotSize) != _quantity)
                    {
                        // The cast truncates. For example, 0.005 lots at LotSize 100 gives 0.5,
                        // which becomes 0 units.
                        Order.Quantity.Value = ((int)(_quantity * (long)Order.Symbol.LotSize));
                    }
                }
                else
                {
                    Order.Quantity.Value = ((int)(_quantity));
                }

                // The command is re-queried only after load, because SendOrder is still null
                // before ViewAwareStatusService_ViewLoaded runs.
                if (_isLoaded)
                {
                    SendOrder.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Input is trimmed and upper-cased before it is compared, so " msft " and "MSFT" count as
        /// the same symbol. Null or blank input never clears the current symbol.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                value = value?.Trim();
                value = value?.ToUpper();
                if (_symbol == value)
                    return;

                if (string.IsNullOrEmpty(value))
                {
                    // A null or blank value is not stored. The notification is posted through the
                    // dispatcher so it arrives after the current binding update has finished, and
                    // the view then re-reads and shows the previous _symbol.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { base.NotifyPropertyChanged("Symbol"); }));
                    return;
                }

                _symbol = value;
                base.NotifyPropertyChanged("Symbol");

                // Writing Order's symbol can raise Symbol_PropertyChanged. That handler sets this
                // property to the same value again, and the equality check above returns early.
                Order.Symbol.SymbolName.Value = _symbol;
                GetTaxationMethods();

                // This is true whenever _modelInterface is not null. After OnDispose sets it to
                // null, the lookup and button refresh are skipped.
                if (_modelInterface is IOXDataModel)
                {
                    // A lookup starts only when the normalized symbol is not in the model's symbol
                    // list. The match uses an ordinal, case-sensitive Equals against each entry's
                    // symbol text.
                    if (Array.Find<SimpleClassProperty<SymbolInfo>>(_symbolsInfo.Value.ToArray(), s => s.Value.Symbol.Value.ToString().Equals(_symbol)) == null)
                        _modelInterface.StartLookup(_symbol);

                    EnableSellButton = _modelInterface.IsSellButtonEnabled();
                    EnableBuyButton = _modelInterface.IsBuyButtonEnabled();
                    // The model's increment for the symbol replaces whatever
                    // IncrementPropertyChanged or Preferences_PropertyChanged last set.
                    QuantityIncrement = (decimal)_modelInterface.GetQuantityIncrement(_symbol);
                }
            }
        }

        public decimal QuantityIncrement
        {
            get { return _quantityIncrement; }
            set
            {
                if (_quantityIncrement != value)
                {
                    _quantityIncrement = value;
                    base.NotifyPropertyChanged("QuantityIncrement");
                }
            }
        }

        /// <summary>
        /// Shown in lots or units like Quantity. SetQuantity is re-queried whenever it changes.
        /// </summary>
        public double PositionQuantity
        {
            get { return _dPositionQuantity; }
            set
            {
                if (_dPositionQuantity != value)
                {
                    _dPositionQuantity = value;
                    base.NotifyPropertyChanged("PositionQuantity");
                }
            }
        }

        public AccountListViewModel AccountList
        {
            get { return _accountListViewModel; }
            set
            {
                if (_accountListViewModel != value)
                {
                    _accountListViewModel = value;
                    base.NotifyPropertyChanged("AccountListViewModel");
                }
            }
        }

        public SymbolsInfoViewModel SymbolsInfo
        {
            get { return _symbolsInfoViewModel; }
            set
            {
                if (_symbolsInfoViewModel != value)
                {
                    _symbolsInfoViewModel = value;
                    base.NotifyPropertyChanged("SymbolsInfoViewModel");
                }
            }
        }

        /// <summary>
        /// Comparison is ordinal and case-sensitive. The old fund source is cleared only when a
        /// non-blank account is being replaced, so the first assignment, including the one
        /// ManageAccounts makes after resetting _currentAccountId to empty, keeps the order's fund
        /// source.
        /// </summary>
        public string CurrentAccountId
        {
            get { return _currentAccountId; }
            set
            {
                if (!string.Equals(_currentAccountId, value, StringComparison.Ordinal))
                {
                    if (!string.IsNullOrWhiteSpace(_currentAccountId))
                    {
                        // Reset Fund Source if Account is changed. but not if initial account being set
                        Order.FundSource.Value = null;
                    }

                    _currentAccountId = value;
                    base.NotifyPropertyChanged("CurrentAccountId");

                    if (!string.IsNullOrEmpty(_currentAccountId))
                    {
                        // Writing BrokerID raises BrokerID_PropertyChanged, which assigns the same
                        // ID back here and stops at the equality check.
                        Order.BrokerID.Value = _currentAccountId;
                        GetFundSources();
                        GetTaxationMethods();

                        // Preferences are read again for each account, so the lot-method default
                        // chosen below reflects the latest settings.
                        _modelInterface.GetPreferences(out _preferences);

                        // If the preferences has a lot selection method selected ... and the order has not set a lot selection method ... carry forward the preference option to this lot selection method
                        if (_preferences.LotSelectionMethod != null && !Order.LotSelectionMethod.HasValue)
                            CurrentLotSelectionMethod = _preferences.LotSelectionMethod;
                        else
                            CurrentLotSelectionMethod = Order.LotSelectionMethod.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by ManageFundSources from _fundSources.
        /// </summary>
        public FundSourceListViewModel FundSourceList
        {
            get { return _fundSourceListViewModel; }
            set
            {
                if (_fundSourceListViewModel != value)
                {
                    _fundSourceListViewModel = value;
                    base.NotifyPropertyChanged("FundSourceListViewModel");
                }
            }
        }

        /// <summary>
        /// Fund source strings treated as cash. A match with any entry turns off the lot-selection
        /// list.
        /// </summary>
        private static readonly string[] cashInAllLanguages = { "Cash", "現物", "النقد", "现款交易", "現金", "현금" };

        /// <summary>
        /// A linear scan with a case-insensitive, culture-aware comparison. Null never compares
        /// equal to an entry, so a null fund source returns false and leaves the lot list enabled.
        /// </summary>
        private static bool IsCashInSomeLanguage(string fundSourceValue)
        {
            bool result = false;
            for (int i = 0; i < cashInAllLanguages.Length; i++)
            {
                if (string.Compare(fundSourceValue, cashInAllLanguages[i], true) == 0)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// An empty or null value is stored and notified but not written to Order. In that case the
        /// cash test below still uses the fund source Order already holds.
        /// </summary>
        public string CurrentFundSource
        {
            get { return _currentFundSource; }
            set
            {
                if (!string.Equals(_currentFundSource, value, StringComparison.Ordinal))
                {
                    _currentFundSource = value;
                    base.NotifyPropertyChanged("CurrentFundSource");

                    if (!string.IsNullOrEmpty(_currentFundSource))
                    {
                        Order.FundSource.Value = _currentFundSource;
                    }

                    // Asks the model whether lot selection applies at all. If it does not, the
                    // list is emptied and disabled whatever the fund source is.
                    if (_modelInterface.IsLotSelectionListEnabled())
                    {
                        // This refill may set CurrentLotSelectionMethod, from the preference when
                        // Order has no method yet, before the enabled state is decided.
                        GetLotSelectionMethods();
                        EnableLotSelectionMethodList = !IsCashInSomeLanguage(Order.FundSource.Value);

                        // The model is told the same enabled state the view binds to, so both
                        // sides agree on whether a lot method is part of the order.
                        _modelInterface.EnableLotSelectionList(EnableLotSelectionMethodList);

                        // Explicitly clear the lot selection method list if we are disabled because we will no longer be in sync with the (hidden) combo box
                        if (!EnableLotSelectionMethodList)
                            LotSelectionMethodList.Clear();
                    }
                    else
                    {
                        LotSelectionMethodList.Clear();
                        EnableLotSelectionMethodList = false;
                    }

                    // Taxation methods can differ by fund source, so the list and the order's
                    // taxation method are refreshed after every fund-source change.
                    GetTaxationMethods();

                    // Only the sell button is re-queried here. The buy button is refreshed
                    // elsewhere.
                    EnableSellButton = _modelInterface.IsSellButtonEnabled();
                }
            }
        }

        public TaxationMethodListViewModel TaxationMethodList
        {
            get { return _taxationMethodListViewModel; }
            set
            {
                if (_taxationMethodListViewModel != value)
                {
                    _taxationMethodListViewModel = value;
                    base.NotifyPropertyChanged("TaxationMethodListViewModel");
                }
            }
        }

        /// <summary>
        /// Empty or null values are stored but not written to Order. Both buttons are re-queried
        /// because the taxation method can affect either side.
        /// </summary>
        public string CurrentTaxationMethod
        {
            get { return _currentTaxationMethod; }
            set
            {
                if (!string.Equals(_currentTaxationMethod, value, StringComparison.Ordinal))
                {
                    _currentTaxationMethod = value;
                    base.NotifyPropertyChanged("CurrentTaxationMethod");

                    if (!string.IsNullOrEmpty(_currentTaxationMethod))
                        Order.TaxationMethod.Value = _currentTaxationMethod;
                    
                    EnableSellButton = _modelInterface.IsSellButtonEnabled();
                    EnableBuyButton = _modelInterface.IsBuyButtonEnabled();
                }
            }
        }

        /// <summary>
        /// Rebuilt by ManageLotSelectionMethods. CurrentFundSource also clears it directly whenever
        /// the list is disabled.
        /// </summary>
        public LotSelectionMethodListViewModel LotSelectionMethodList
        {
            get { return _lotSelectionMethodListViewModel; }
            set
            {
                if (_lotSelectionMethodListViewModel != value)
                {
                    _lotSelectionMethodListViewModel = value;
                    base.NotifyPropertyChanged("LotSelectionMethodListViewModel");
                }
            }
        }

        /// <summary>
        /// Empty or null values are stored but leave Order.LotSelectionMethod as it was.
        /// </summary>
        public string CurrentLotSelectionMethod
        {
            get { return _currentLotSelectionMethod; }
            set
            {
                if (!string.Equals(_currentLotSelectionMethod, value, StringComparison.Ordinal))
                {
                    _currentLotSelectionMethod = value;
                    base.NotifyPropertyChanged("CurrentLotSelectionMethod");

                    if (!string.IsNullOrEmpty(_currentLotSelectionMethod))
                        Order.LotSelectionMethod.Value = _currentLotSelectionMethod;
                }
            }
        }

        /// <summary>
        /// Computed from the cash test and from the model's IsLotSelectionListEnabled, in both
        /// CurrentFundSource and GetFundSources.
        /// </summary>
        public bool EnableLotSelectionMethodList
        {
            get { return _enableLotSelectionMethodList; }
            set
            {
                if (_enableLotSelectionMethodList != value)
                {
                    _enableLotSelectionMethodList = value;
                    base.NotifyPropertyChanged("EnableLotSelectionMethodList");
                }
            }
        }

        /// <summary>
        /// Set only from the model's IsSellButtonEnabled result. CanSendOrder asks the model
        /// directly instead of reading this flag.
        /// </summary>
        public bool EnableSellButton
        {
            get { return _enableSellButton; }
            set
            {
                if (_enableSellButton != value)
                {
                    _enableSellButton = value;
                    base.NotifyPropertyChanged("EnableSellButton");
                }
            }
        }

        public bool EnableBuyButton
        {
            get { return _enableBuyButton; }
            set
            {
                if (_enableBuyButton != value)
                {
                    _enableBuyButton = value;
                    base.NotifyPropertyChanged("EnableBuyButton");
                }
            }
        }

        /// <summary>
        /// A culture-aware, case-sensitive compare decides whether the value changed. Any non-empty
        /// message makes CanSendOrder return false and makes Layouts come back empty.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Compare(_errorMessage, value, false) != 0)
                {
                    _errorMessage = value;
                    base.NotifyPropertyChanged("ErrorMessage");
                    if (_isLoaded)
                    {
                        SendOrder.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The equality check runs before validation, so reassigning the current value never
        /// throws. A new Sell or SellShort value throws. For example, if Order.BuyState changes to
        /// Sell, BuyOrderState_PropertyChanged raises this exception inside the model's event.
        /// </summary>
        public OrderAction BuyState
        {
            get { return _buyState; }
            set
            {
                if (_buyState == value)
                    return;

                if (value == OrderAction.Sell || value == OrderAction.SellShort)
                    throw new Exception("Wrong BuyState OrderAction");
                
                _buyState = value;
                base.NotifyPropertyChanged("BuyState");
            }
        }

        /// <summary>
        /// The mirror rule of BuyState: a new Buy or BuyToCover value throws, and an unchanged
        /// value returns without checks.
        /// </summary>
        public OrderAction SellState
        {
            get { return _sellState; }
            set
            {
                if (_sellState != value)
                {
                    if (value == OrderAction.Buy || value == OrderAction.BuyToCover)
                        throw new Exception("Wrong SellState OrderAction");

                    _sellState = value;
                    base.NotifyPropertyChanged("SellState");
                }
            }
        }

        // Check partner 3, 6, 9, 10, 13, 14, 15 to reverse colors for right half panel
        [DllImport("orshr20.dll")]
        public static extern int TSGetPartnerID();
        /// <summary>
        /// Calls the native TSGetPartnerID on every read, with nothing cached, and returns true
        /// only for the IDs listed in the switch.
        /// </summary>
        public bool IsReversedColor
        {
            get
            {
                switch (TSGetPartnerID())
                {
                    case 3:
                    case 6:
                    case 9:
                    case 10:
                    case 13:
                    case 14:
                    case 15:
                        return true;
                    default:
                        break;
                }
                return false;
            }
        }

        #region Commands
        /// <summary>
        /// The setter is private and called only from ViewAwareStatusService_ViewLoaded. Each of
        /// the four command properties notifies on every assignment.
        /// </summary>
        public SimpleCommand<object, object> SendOrder
        {
            get { return _sendOrder; }
            private set
            {
                _sendOrder = value;
                base.NotifyPropertyChanged("SendOrder");
            }
        }

        public SimpleCommand<object, object> SetQuantity
        {
            get { return _setQuantity; }
            private set
            {
                _setQuantity = value;
                base.NotifyPropertyChanged("SetQuantity");
            }
        }

        public SimpleCommand<object, object> ClosePosition
        {
            get { return _closePosition; }
            private set
            {
                _closePosition = value;
                base.NotifyPropertyChanged("ClosePosition");
            }
        }

        public SimpleCommand<object, object> CancelOrder
        {
            get { return _cancelOrder; }
            private set { _cancelOrder = value; base.NotifyPropertyChanged("CancelOrder"); }
        }
        #endregion
        #endregion
        #endregion

        #region Methods
        #region Override
        /// <summary>
        /// Both buttons are re-read from the model rather than derived from the event data.
        /// </summary>
        private void OnReset(object sender, EventArgs e)
        {
            EnableSellButton = _modelInterface.IsSellButtonEnabled();
            EnableBuyButton = _modelInterface.IsBuyButtonEnabled();
        }

        /// <summary>
        /// The bool argument is ignored, and the model is queried again instead.
        /// </summary>
        private void OnSellStatusChanged(object sender, bool value)
        {
            EnableSellButton = _modelInterface.IsSellButtonEnabled();
        }

        private void OnBuyStatusChanged(object sender, bool value)
        {
            EnableBuyButton = _modelInterface.IsBuyButtonEnabled();
        }

        /// <summary>
        /// The current fund source is passed by ref so the model can replace it, for example with a
        /// default for the new account. The result is written back before the list view models are
        /// rebuilt. ManageFundSources then assigns CurrentFundSource, which continues the refresh
        /// chain.
        /// </summary>
        private void GetFundSources()
        {
            // The shared collection is emptied before the model refills it for CurrentAccountId.
            _fundSources.Clear();

            string fundSource = Order.FundSource.Value;
            _modelInterface.GetFundSources(ref _fundSources, CurrentAccountId, ref fundSource);

            Order.FundSource.Value = fundSource;
            EnableLotSelectionMethodList = !IsCashInSomeLanguage(Order.FundSource.Value);

            ManageFundSources(_fundSources);
        }

        /// <summary>
        /// Seeds the model with the last selected taxation method. Order keeps its own value unless
        /// it is blank, in which case the model's chosen method fills it.
        /// </summary>
        private void GetTaxationMethods()
        {
            string taxationMethod = _currentTaxationMethod;

            _taxationMethods.Clear();

            _modelInterface.GetTaxationMethods(ref _taxationMethods, CurrentAccountId, ref taxationMethod);

            // Save again in case the model interface changed this value
            if (string.IsNullOrWhiteSpace(Order.TaxationMethod.Value))
                Order.TaxationMethod.Value = taxationMethod;

            ManageTaxationMethods(_taxationMethods);
        }

        /// <summary>
        /// The preference applies only when Order has no lot-selection method yet. Otherwise
        /// Order's own value is re-applied through the setter before the list is rebuilt.
        /// </summary>
        private void GetLotSelectionMethods()
        {
            _lotSelectionMethods.Clear();

            _modelInterface.GetLotSelectionMethods(ref _lotSelectionMethods);

            if (_preferences.LotSelectionMethod != null && !Order.LotSelectionMethod.HasValue)
                CurrentLotSelectionMethod = _preferences.LotSelectionMethod;
            else
                CurrentLotSelectionMethod = Order.LotSelectionMethod.Value;

            ManageLotSelectionMethods(_lotSelectionMethods);
        }

        /// <summary>
        /// Teardown runs only when the model implements IDisposable. In that case handlers are
        /// detached and the view service is closed before the model is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            IDisposable disposableModelInterface = _modelInterface as IDisposable;

            if (disposableModelInterface != null)
            {
                UnsubscribeToEvents();

                _viewAwareStatusService.Close();
                // Set to null before Dispose, so the Symbol setter's type check skips model calls
                // if any late event still arrives.
                _modelInterface = null;
                disposableModelInterface.Dispose();
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// The commands are created only at run time, not in the designer. _isLoaded becomes true
        /// in both cases.
        /// </summary>
        private void ViewAwareStatusService_ViewLoaded()
        {
            if (!MEFedMVVM.Common.Designer.IsInDesignMode)
            {
                #region Commands
                SendOrder = new SimpleCommand<object, object>(CanSendOrder, ExecuteSendOrder);
                // Runs CanSendOrder once straight away, so the send button starts with the correct
                // enabled state.
                SendOrder.RaiseCanExecuteChanged();

                SetQuantity = new SimpleCommand<object, object>(CanSetQuantity, ExecuteSetQuantity);
                ClosePosition = new SimpleCommand<object, object>(CanClosePosition, ExecuteClosePosition);
                CancelOrder = new SimpleCommand<object, object>(CanCancelOrder, ExecuteCancelOrder);
                #endregion
            }

            _isLoaded = true;
        }

        /// <summary>
        /// Each model part is cast to the OXModel base to reach PropertyChanged. Every line here
        /// has a matching removal in UnsubscribeToEvents, and the two lists must stay in step.
        /// </summary>
        private void SubscribeToEvents()
        {
            _viewAwareStatusService.ViewLoaded += ViewAwareStatusService_ViewLoaded;
            ((OXModel)_actions).PropertyChanged += ActionsOrTypes_PropertyChanged;
            ((OXModel)_orderTypes).PropertyChanged += ActionsOrTypes_PropertyChanged;
            ((OXModel)_preferences).PropertyChanged += Preferences_PropertyChanged;
            ((OXModel)_accounts).PropertyChanged += Accounts_PropertyChanged;
            ((OXModel)_symbolsInfo).PropertyChanged += SymbolsInfo_PropertyChanged;
            ((OXModel)Order.BuyState).PropertyChanged += BuyOrderState_PropertyChanged;
            ((OXModel)Order.SellState).PropertyChanged += SellOrderState_PropertyChanged;
            ((OXModel)Order.Quantity).PropertyChanged += OrderQuantityPropertyChanged;
            ((OXModel)Order.BrokerID).PropertyChanged += BrokerID_PropertyChanged;
            ((OXModel)Order.Symbol).PropertyChanged += Symbol_PropertyChanged;
            ((OXModel)_closeState).PropertyChanged += ClosePositionState_PropertyChanged;
            ((OXModel)_cancelState).PropertyChanged += CancelOrderState_PropertyChanged;
            ((OXModel)Order.MarketData.Category).PropertyChanged += Category_PropertyChanged;
            ((OXModel)Order.PositionInfo.Quantity).PropertyChanged += PositionQuantity_PropertyChanged;
            ((OXModel)Order.Symbol.Increment).PropertyChanged += IncrementPropertyChanged;
            ((OXModel)Order.Symbol.IsLotsEnabled).PropertyChanged += IsLotsEnabledPropertyChanged;
            ((OXModel)_fundSources).PropertyChanged += FundSources_PropertyChanged;
            ((OXModel)_taxationMethods).PropertyChanged += TaxationMethods_PropertyChanged;
            ((OXModel)_lotSelectionMethods).PropertyChanged += LotSelectionMethods_PropertyChanged;
        }

        /// <summary>
        /// Detaches from the current _preferences and Order parts, in the same order as
        /// SubscribeToEvents.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            _viewAwareStatusService.ViewLoaded -= ViewAwareStatusService_ViewLoaded;
            ((OXModel)_actions).PropertyChanged -= ActionsOrTypes_PropertyChanged;
            ((OXModel)_orderTypes).PropertyChanged -= ActionsOrTypes_PropertyChanged;
            ((OXModel)_preferences).PropertyChanged -= Preferences_PropertyChanged;
            ((OXModel)_accounts).PropertyChanged -= Accounts_PropertyChanged;
            ((OXModel)_symbolsInfo).PropertyChanged -= SymbolsInfo_PropertyChanged;
            ((OXModel)Order.BuyState).PropertyChanged -= BuyOrderState_PropertyChanged;
            ((OXModel)Order.SellState).PropertyChanged -= SellOrderState_PropertyChanged;
            ((OXModel)Order.Quantity).PropertyChanged -= OrderQuantityPropertyChanged;
            ((OXModel)Order.BrokerID).PropertyChanged -= BrokerID_PropertyChanged;
            ((OXModel)Order.Symbol).PropertyChanged -= Symbol_PropertyChanged;
            ((OXModel)_closeState).PropertyChanged -= ClosePositionState_PropertyChanged;
            ((OXModel)_cancelState).PropertyChanged -= CancelOrderState_PropertyChanged;
            ((OXModel)Order.MarketData.Category).PropertyChanged -= Category_PropertyChanged;
            ((OXModel)Order.PositionInfo.Quantity).PropertyChanged -= PositionQuantity_PropertyChanged;
            ((OXModel)Order.Symbol.Increment).PropertyChanged -= IncrementPropertyChanged;
            ((OXModel)Order.Symbol.IsLotsEnabled).PropertyChanged -= IsLotsEnabledPropertyChanged;
            ((OXModel)_fundSources).PropertyChanged -= FundSources_PropertyChanged;
            ((OXModel)_taxationMethods).PropertyChanged -= TaxationMethods_PropertyChanged;
            ((OXModel)_lotSelectionMethods).PropertyChanged -= LotSelectionMethods_PropertyChanged;
        }

        /// <summary>
        /// Counts fractional digits by shifting one digit left at a time until nothing is left
        /// after the point. For example, 0.25 becomes 2.5, leaving 0.5 after one digit, then 5.0,
        /// leaving 0 after two, so the result is 2. The cap of 7 ends the loop for values whose
        /// binary fraction never reaches zero.
        /// </summary>
        private int GetDecimalPlaces(double dVal)
        {
            int iDecimalPlace = 0;

            dVal = Math.Abs(dVal);
            dVal = dVal - (int)dVal;
            while (dVal != 0)
            {
                dVal *= 10;
                ++iDecimalPlace;

                // decimalplaces should have 7 maximum
                if (iDecimalPlace >= 7)
                    break;

                dVal = dVal - (int)dVal;
            }

            return iDecimalPlace;
        }

        /// <summary>
        /// Copies the flag and ignores which sub-property changed.
        /// </summary>
        private void IsLotsEnabledPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsLotEnabled = Order.Symbol.IsLotsEnabled.Value;
        }

        /// <summary>
        /// The quantity increment becomes the symbol increment times the preferred multiple. For
        /// example, 0.01 × 5 gives 0.05, with DecimalPlaces 2.
        /// </summary>
        private void IncrementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DecimalPlaces = GetDecimalPlaces(Order.Symbol.Increment.Value);
            QuantityIncrement = (decimal)(Order.Symbol.Increment.Value * _preferences.QuantityInc);
        }

        /// <summary>
        /// The asset-class name is stored for UpdateLayouts and broadcast through Mediator under
        /// "AssetClassChanged". Unmatched categories broadcast an empty string.
        /// </summary>
        private void Category_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string newCategory = AssetClassFromCategoryInt(Order.MarketData.Category);

            _currentAssetClass = newCategory;
            Mediator.Instance.NotifyColleagues<string>("AssetClassChanged", newCategory);
        }

        /// <summary>
        /// The sender is the position quantity property itself. With lots enabled, 250 units at
        /// LotSize 100 gives 2.5.
        /// </summary>
        private void PositionQuantity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ((bool)Order.Symbol.IsLotsEnabled)
            {
                PositionQuantity = (double)((SimpleValueProperty<double>)sender) / (long)Order.Symbol.LotSize;
            }
            else
            {
                PositionQuantity = (double)((SimpleValueProperty<double>)sender);
            }

            if (SetQuantity != null)
            {
                SetQuantity.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Null-checked because the model can raise this before the view loads and the command
        /// exists.
        /// </summary>
        private void ClosePositionState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ClosePosition != null)
            {
                ClosePosition.RaiseCanExecuteChanged();
            }
        }

        private void CancelOrderState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (CancelOrder != null)
            {
                CancelOrder.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reacts only to changes of "Value", and only when a broker ID is present, so clearing the
        /// ID does not clear the current account.
        /// </summary>
        private void BrokerID_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Value") && Order.BrokerID.HasValue)
            {
                CurrentAccountId = Order.BrokerID.Value;
            }
        }

        /// <summary>
        /// Only "HasValue" changes rebuild the list. ManageAccounts then re-applies the order's
        /// broker ID.
        /// </summary>
        private void Accounts_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasValue"))
            {
                ManageAccounts(_accounts);
            }
        }

        private void SymbolsInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasValue"))
            {
                ManageSymbolsList(_symbolsInfo);
            }
        }

        /// <summary>
        /// The cast value goes through the BuyState setter, which rejects sell-side actions.
        /// </summary>
        private void BuyOrderState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BuyState = (OrderAction)Order.BuyState;
        }

        private void SellOrderState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SellState = (OrderAction)Order.SellState;
        }

        /// <summary>
        /// Only QuantityInc changes matter. With lots enabled the increment is the symbol increment
        /// times QuantityInc; without lots it is QuantityInc alone.
        /// </summary>
        private void Preferences_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("QuantityInc", StringComparison.OrdinalIgnoreCase))
            {
                if ((bool)Order.Symbol.IsLotsEnabled)
                {
                    QuantityIncrement = (decimal)(Order.Symbol.Increment.Value * _preferences.QuantityInc);
                }
                else
                {
                    QuantityIncrement = (decimal)_preferences.QuantityInc;
                }
            }
        }

        /// <summary>
        /// Both the actions and order-types collections route here, because CanSendOrder checks
        /// their Enable flags.
        /// </summary>
        private void ActionsOrTypes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (SendOrder != null)
            {
                SendOrder.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The inverse of the Quantity setter, using decimal division. For example, 250 units at
        /// LotSize 100 gives 2.5 lots. The comparison keeps an unchanged value from going back
        /// through the setter.
        /// </summary>
        private void OrderQuantityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ((bool)Order.Symbol.IsLotsEnabled)
            {
                decimal quantity = (decimal)((int)(Order.Quantity)) / (long)Order.Symbol.LotSize;
                if (quantity != _quantity)
                {
                    Quantity = quantity;
                }
            }
            else
            {
                // No comparison is needed here, because the Quantity setter returns early when the
                // value is unchanged.
                Quantity = (decimal)((int)(Order.Quantity));
            }
        }

        /// <summary>
        /// Passes Order's symbol name through the normalizing setter. A blank name re-notifies
        /// without changing the stored symbol.
        /// </summary>
        private void Symbol_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Symbol = Order.Symbol.SymbolName.Value;
        }

        /// <summary>
        /// Only "HasValue" changes rebuild the fund-source list and re-apply Order's fund source.
        /// </summary>
        private void FundSources_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasValue"))
            {
                ManageFundSources(_fundSources);
            }
        }

        private void TaxationMethods_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void LotSelectionMethods_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("HasValue"))
            {
                ManageLotSelectionMethods(_lotSelectionMethods);
            }
        }

        /// <summary>
        /// Hands the requester the live Order instance, not a copy.
        /// </summary>
        public void GetOrder(object source, GetOrderEventArgs args)
        {
            args.Order = Order;
        }

        /// <summary>
        /// Event-handler signature so a host can wire a close event straight to disposal.
        /// </summary>
        public void Close(object sender, EventArgs e)
        {
            OnDispose();
        }

        /// <summary>
        /// Error text from the model or host becomes ErrorMessage, which blocks sending and empties
        /// Layouts until it is cleared.
        /// </summary>
        public void Error(object sender, ErrorMessageEventArgs e)
        {
            this.ErrorMessage = e.Error;
        }

        /// <summary>
        /// Every read recomputes the list while there is no error, and empties it while an error is
        /// set. The same list instance is returned each time.
        /// </summary>
        public List<KeyValuePair<string, string>> Layouts
        {
            private set
            {
                if (_layouts != value) _layouts = value;
            }
            get
            {
                if (string.IsNullOrEmpty(_errorMessage))
                {
                    UpdateLayouts();
                }
                else
                {
                    _layouts.Clear();
                }

                return _layouts;
            }
        }

        /// <summary>
        /// Queries the MEF container for every export under contract "TradeBarType" that carries
        /// string DisplayName, Id and AssetClass metadata. It keeps those whose AssetClass matches
        /// the current asset class, ignoring case, as (Id, DisplayName) pairs.
        /// </summary>
        void UpdateLayouts()
        {
            List<KeyValuePair<string, Type>> constraints = new List<KeyValuePair<string, Type>>();

            constraints.Add(new KeyValuePair<string, Type>("DisplayName", typeof(string)));

            constraints.Add(new KeyValuePair<string, Type>("Id", typeof(string)));

            constraints.Add(new KeyValuePair<string, Type>("AssetClass", typeof(string)));

            var container = LocatorBootstrapper.EnsureLocatorBootstrapper();
            // ZeroOrMore cardinality means an empty result just leaves the list empty, with no
            // exception.
            var exports = container.GetExports(new ContractBasedImportDefinition("TradeBarType", "System.Windows.Controls.UserControl", constraints, ImportCardinality.ZeroOrMore, false, false, CreationPolicy.NonShared));

            _layouts.Clear();

            foreach (Export export in exports)
            {
                // Only the metadata is read. No export's Value is requested.
                if (string.Equals((string)export.Metadata["AssetClass"], _currentAssetClass, StringComparison.OrdinalIgnoreCase))
                {
                    _layouts.Add(new KeyValuePair<string, string>((string)export.Metadata["Id"], (string)export.Metadata["DisplayName"]));
                }
            }

            // Every export from the query is released back to the container after filtering,
            // including those that did not match.
            foreach (Export export in exports)
            {
                container.ReleaseExport(export);
            }
        }
        #endregion

        #region CanSendOrder CanSetQuantity CanClosePositionCanCancelOrder

        #region SendOrder

        /// <summary>
        /// The clicked element's settings are loaded into PropertyBag first, and every later step
        /// reads from it. Forex orders take BuyState or SellState as their action; other orders use
        /// the button's action as given. Market and stop orders on ATS-compatible forex symbols
        /// stop here when there is no protection price.
        /// </summary>
        private void ExecuteSendOrder(object obj)
        {
            Properties.PropertyBag.Populate(obj as DependencyObject);

            Order.OrderType.Value = (OrderType)Properties.PropertyBag.Type;
            if (Order.MarketData.Category.Value == (long)AssetType.Forex)
            {
                // Only the direction of the button's action matters for forex. Buy or BuyToCover
                // selects BuyState, and anything else selects SellState.
                if (Properties.PropertyBag.Action.Value == OrderAction.Buy || Properties.PropertyBag.Action.Value == OrderAction.BuyToCover)
                {
                    Order.OrderAction.Value = BuyState;
                }
                else
                {
                    Order.OrderAction.Value = SellState;
                }

                // Protection Price validations
                if (Order.Symbol.CustomSymbolAttribute.Value == (int)SymbolAttribute.IsATSCompatible)
                {
                    // A protection price of zero counts as missing. The order is not sent, and a
                    // message chosen by UI culture is shown.
                    if (Order.ProtectionPrice.Value == 0 &&
                        (Order.OrderType.Value == OrderType.Market || Order.OrderType.Value == OrderType.Stop))
                    {
                        string message = "";
                        string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                        // Chinese cultures are matched by their full name. Any other language gets
                        // the English text.
                        if (culture == "zh")
                        {
                            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-hans" || System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-cn")
                            {
                                message = "保护限价无效或缺失";
                            }
                            else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-hant")
                            {
                                message = "保护限价无效或缺失";
                            }
                            else
                            {
                                message = "UNEXPECTED CHINESE CULTURE";
                            }
                        }
                        else
                        {
                            message = "Please Enter Protection Price";
                        }
                        _messageBoxService.ShowError(message);
                        return;
                    }
                }
            }
            else
            {
                Order.OrderAction.Value = Properties.PropertyBag.Action.Value;
            }

            // Advanced options come from the same element, before the quantity and price are
            // filled.
            SetOrderAdvancedOptions(obj);

            // A quantity set on the button takes priority over the one typed into the bar.
            Order.Quantity.Value = DetermineQuantity();

            if (Properties.PropertyBag.Type == OrderType.Limit)
            {
                Order.LimitPrice.Value.PriceType = Properties.PropertyBag.AutoPrice;
                // For the listed AutoPrice kinds, the bag's Offset becomes the price value. Other
                // kinds set only PriceType and leave the value as it was.
                if (Properties.PropertyBag.AutoPrice != AutoPrice.None)
                {
                    if (Properties.PropertyBag.AutoPrice == AutoPrice.Last ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.MarketLast ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.LastCloseOfDay ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.Index ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.PrevClose ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.Close ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.Settlement ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.MarketClosePrice ||
                        Properties.PropertyBag.AutoPrice == AutoPrice.MarketIndex)
                    {
                        Order.LimitPrice.Value.Value = Properties.PropertyBag.Offset;
                    }
                }
                else
                {
                    // With no AutoPrice, the side is taken from the element's bindings: a binding
                    // to the Ask means sell at the ask, and a binding to the Bid means buy at the
                    // bid.
                    DependencyObject dobj = obj as DependencyObject;

                    var bindings = dobj.EnumerateBindingPaths();

                    bool isSell = bindings.Contains("Order.MarketData.Ask.StringValue");
                    bool isBuy = bindings.Contains("Order.MarketData.Bid.StringValue");
                    bool bFound = false;
                    // When neither price is bound, the element's Tag ("Ask" or "Bid") decides the
                    // side instead.
                    if (!isSell && !isBuy)
                    {
                        bFound = FindBuyOrSell(ref isBuy, dobj);
                        if (bFound && !isBuy)
                        {
                            isSell = true;
                        }
                    }

                    // Sell is tested first, so an element bound to both prices uses the ask.
                    if (isSell)
                    {
                        Order.LimitPrice.Value.Value = (double)Order.MarketData.Ask;
                    }
                    else
                    {
                        if (isBuy)
                        {
                            Order.LimitPrice.Value.Value = (double)Order.MarketData.Bid;
                        }
                        else
                        {
                            // With no side found, a limit price cannot be chosen. A message chosen
                            // by UI culture is shown and the order is not sent.
                            string message = "";
                            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                            switch (culture)
                            {
                                case "ja":
                                    message = "指値価格ボタンが設定されていません。";
                                    break;
                                case "zh":
                                    if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-hans" || System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-cn")
                                    {
                                        message = "限价按钮未配置";
                                    }
                                    else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower() == "zh-hant")
                                    {
                                        message = "尚未設定限價按鈕";
                                    }
                                    else
                                    {
                                        message = "UNEXPECTED CHINESE CULTURE";
                                    }
                                    break;
                                default:
                                    message = "Limit price button is not configured";
                                    break;
                            }
                            _messageBoxService.ShowError(message);
                            return;
                        }
                    }
                }
            }

            string errorMessage;
            // The model sends Order as filled in above. Any error text it returns is shown, and
            // the fields stay set.
            _modelInterface.SendOrder(out errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
                _messageBoxService.ShowError(errorMessage);
        }

        /// <summary>
        /// Each check returns false as soon as it fails: a missing or non-DependencyObject
        /// parameter, a failed PropertyBag load, a pending error, a zero quantity, or no accounts
        /// or order types. Side-specific model checks follow, and finally the Enable flags of the
        /// chosen action and order type.
        /// </summary>
        private bool CanSendOrder(object obj)
        {
            if (obj == null || !(obj is DependencyObject))
                return false;

            if (!Properties.PropertyBag.Populate(obj as DependencyObject))
                return false;

            if (!string.IsNullOrEmpty(_errorMessage))
                return false;

            if (Quantity == decimal.Zero)
                return false;

            if (_accounts.Value.Count() == 0)
                return false;

            if (_orderTypes.Value.Count() == 0)
                return false;

            bool isBuy = false;

            // FindBuyOrSell is used only to see whether the element carries an Ask or Bid Tag. The
            // side itself is then recomputed from the bag's action.
            if (FindBuyOrSell(ref isBuy, obj as DependencyObject))
            {
                isBuy = Properties.PropertyBag.Action == OrderAction.Buy || Properties.PropertyBag.Action == OrderAction.BuyToCover;

                if (!isBuy && _modelInterface != null && !_modelInterface.IsSellButtonEnabled())
                    return false;
            }

            // The second pass repeats the Tag check for the buy side. The first pass blocked
            // disabled sells, and this one blocks disabled buys.
            isBuy = false;

            if (FindBuyOrSell(ref isBuy, obj as DependencyObject))
            {
                isBuy = Properties.PropertyBag.Action == OrderAction.Buy || Properties.PropertyBag.Action == OrderAction.BuyToCover;

                if (isBuy && _modelInterface != null && !_modelInterface.IsBuyButtonEnabled())
                    return false;
            }

            // The collections are indexed by the action's and type's integer value, so they must
            // hold an entry at each enum position.
            if (_actions[(int)Properties.PropertyBag.Action.Value].Enable)
            {
                return _orderTypes[(int)Properties.PropertyBag.Type.Value].Enable;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// For example, with lots enabled and LotSize 100, a button quantity of 3 gives 300.
        /// Without a button quantity, a bar quantity of 2.5 gives 250. Each result is truncated to
        /// int.
        /// </summary>
        private int DetermineQuantity()
        {
            if (Properties.PropertyBag.Quantity.HasValue)
            {
                if ((bool)Order.Symbol.IsLotsEnabled)
                {
                    return (int)(Properties.PropertyBag.Quantity.Value * (long)Order.Symbol.LotSize);
                }
                else
                {
                    return (int)Properties.PropertyBag.Quantity.Value;
                }
            }
            else
            {
                if ((bool)Order.Symbol.IsLotsEnabled)
                {
                    return (int)(Quantity * (long)Order.Symbol.LotSize);
                }
                else
                {
                    return (int)Quantity;
                }
            }
        }
        #endregion

        #region SetQuantity

        /// <summary>
        /// An element with no local Quantity value sets the whole available position, made positive
        /// after flooring, so 3.7 becomes 3 and -3.7 becomes 4. Otherwise the element's quantity is
        /// multiplied by LotSize whether or not lots are enabled.
        /// </summary>
        private void ExecuteSetQuantity(object obj)
        {
            DependencyObject dobj = obj as DependencyObject;

            if (dobj.ReadLocalValue(Properties.QuantityProperty) == DependencyProperty.UnsetValue)
            {
                Order.Quantity.Value = (int)Math.Abs(Math.Floor(Order.PositionInfo.QuantityAvailable.Value));
            }
            else
            {
                Order.Quantity.Value = (int)(Properties.GetQuantity(dobj) * (long)Order.Symbol.LotSize);
            }
        }

        private bool CanSetQuantity(object obj)
        {
            return true;
        }

        #endregion

        #region ClosePosition

        /// <summary>
        /// Follows the model's close-position state, and is re-queried on its PropertyChanged.
        /// </summary>
        private bool CanClosePosition(object obj)
        {
            return _closeState.Enable;
        }

        /// <summary>
        /// Advanced options from the clicked element are copied into Order before the close, and
        /// any error text the model returns is shown.
        /// </summary>
        private void ExecuteClosePosition(object obj)
        {
            SetOrderAdvancedOptions(obj);

            string errorMessage;
            _modelInterface.ClosePosition(out errorMessage);

            if (!string.IsNullOrEmpty(errorMessage))
                _messageBoxService.ShowError(errorMessage);
        }

        #endregion

        #region CancelOrder

        private bool CanCancelOrder(object obj)
        {
            return _cancelState.Enable;
        }

        /// <summary>
        /// Sends the current symbol, account, fund source and taxation method, plus the user's
        /// cancel-all warning preference, to the model's cancel-all call.
        /// </summary>
        private void ExecuteCancelOrder(object obj)
        {
            SetOrderAdvancedOptions(obj);

            _modelInterface.CancelAllOrders(Symbol,
                                            CurrentAccountId,
                                            CurrentFundSource,
                                            CurrentTaxationMethod,
                                            true,
                                            _preferences.ShowCancelAllWarning);
        }

        #endregion

        /// <summary>
        /// Writes only when the text differs, so Order raises no change notification for an
        /// identical value. A null parameter leaves Order unchanged.
        /// </summary>
        private void SetOrderAdvancedOptions(object obj)
        {
            if (obj != null)
            {
                Properties.PropertyBag.Populate(obj as DependencyObject);
                string advOptions = Properties.PropertyBag.AdvanceOptions;
                if (advOptions != Order.AdvancedOptions.Value)
                {
                    Order.AdvancedOptions.Value = advOptions;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the account list and then re-applies Order's broker ID. Resetting
        /// _currentAccountId without notifying makes that assignment count as a change even for the
        /// same ID, so fund sources and taxation methods reload. Because the previous value is
        /// blank, the order's fund source is kept.
        /// </summary>
        private void ManageAccounts(CollectionProperty<SimpleClassProperty<string>> accounts)
        {
            _accountListViewModel.Clear();

            if (accounts.HasValue)
            {
                foreach (var account in _accounts.Value)
                {
                    var accountViewModel = new AccountViewModel();
                    accountViewModel.AccountId = account.Value;
                    this.AccountList.Add(accountViewModel);
                }

                // Assign the account once the account list is populated
                _currentAccountId = string.Empty;
                if (Order.BrokerID.HasValue)
                {
                    CurrentAccountId = Order.BrokerID.Value;
                }
            }
        }

        /// <summary>
        /// Each symbol's exchange, symbol and description are converted to strings for display. An
        /// absent list leaves the view empty.
        /// </summary>
        private void ManageSymbolsList(CollectionProperty<SimpleClassProperty<SymbolInfo>> symbolsInfo)
        {
            _symbolsInfoViewModel.Clear();

            if (symbolsInfo.HasValue)
            {
                foreach (var symbolInfo in _symbolsInfo.Value)
                {
                    var symbolsInfoViewModel = new SymbolsInfoViewModelBase();

                    symbolsInfoViewModel.Exch = (string)symbolInfo.Value.Exchange;

                    symbolsInfoViewModel.Symbol = (string)symbolInfo.Value.Symbol;
                    symbolsInfoViewModel.Desc = (string)symbolInfo.Value.Description;

                    _symbolsInfoViewModel.Add(symbolsInfoViewModel);
                }
            }
        }

        /// <summary>
        /// Uses the same reset-then-assign pattern as ManageAccounts. Re-assigning
        /// CurrentFundSource re-runs the lot-selection and taxation refresh even when the fund
        /// source is unchanged.
        /// </summary>
        private void ManageFundSources(CollectionProperty<SimpleClassProperty<string>> fundSources)
        {
            _fundSourceListViewModel.Clear();

            if (fundSources.HasValue)
            {
                foreach (var fundSource in _fundSources.Value)
                {
                    var fundSourceViewModel = new FundSourceViewModel();
                    fundSourceViewModel.FundSource = fundSource.Value;
                    this.FundSourceList.Add(fundSourceViewModel);
                }

                // Assign the fund source once the fund source list is populated
                _currentFundSource = string.Empty;
                if (Order.FundSource.HasValue)
                {
                    CurrentFundSource = Order.FundSource.Value;
                }
            }
        }

        /// <summary>
        /// Each entry's Enable flag is carried over, so the view can show taxation methods that
        /// cannot be picked. Re-assigning CurrentTaxationMethod re-queries both buttons.
        /// </summary>
        private void ManageTaxationMethods(CollectionProperty<SimpleClassProperty<string>> taxationMethods)
        {
            _taxationMethodListViewModel.Clear();

            if (taxationMethods.HasValue)
            {
                foreach (var taxMethod in _taxationMethods.Value)
                {
                    var taxationMethodViewModel = new TaxationMethodViewModel();
                    taxationMethodViewModel.TaxationMethod = taxMethod.Value;
                    taxationMethodViewModel.TaxationMethodEnabled = taxMethod.Enable;

                    TaxationMethodList.Add(taxationMethodViewModel);
                }

                // Assign the taxation method once the taxation method list is populated
                _currentTaxationMethod = string.Empty;
                if (Order.TaxationMethod.HasValue)
                {
                    CurrentTaxationMethod = Order.TaxationMethod.Value;
                }
            }
        }

        /// <summary>
        /// Same reset-then-assign pattern, re-applying Order's lot-selection method once the list
        /// is rebuilt.
        /// </summary>
        private void ManageLotSelectionMethods(CollectionProperty<SimpleClassProperty<string>> lotSelectionMethods)
        {
            _lotSelectionMethodListViewModel.Clear();

            if (lotSelectionMethods.HasValue)
            {
                foreach (var lotSelectionMethod in _lotSelectionMethods.Value)
                {
                    var lotSelectionMethodViewModel = new LotSelectionMethodViewModel();
                    lotSelectionMethodViewModel.LotSelectionMethod = lotSelectionMethod.Value;

                    LotSelectionMethodList.Add(lotSelectionMethodViewModel);
                }

                // Assign the lot selection method once the lot selection method list is populated
                _currentLotSelectionMethod = string.Empty;
                if (Order.LotSelectionMethod.HasValue)
                {
                    CurrentLotSelectionMethod = Order.LotSelectionMethod.Value;
                }
            }
        }

        /// <summary>
        /// A linear search over the AssetType values. For example, a category equal to
        /// (int)AssetType.Forex returns "Forex". A missing or unmatched category returns an empty
        /// string.
        /// </summary>
        private string AssetClassFromCategoryInt(SimpleValueProperty<int> category)
        {
            if (category.HasValue)
            {
                foreach (AssetType assetType in Enum.GetValues(typeof(AssetType)))
                {
                    if ((int)assetType == category.Value)
                    {
                        return Enum.GetName(typeof(AssetType), assetType);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks through the element's locally set values for one named "Tag". "Ask" means sell and
        /// "Bid" means buy. Only those two values return true, and any other case leaves isBuy
        /// unchanged.
        /// </summary>
        private bool FindBuyOrSell(ref bool isBuy, DependencyObject dobj)
        {
            for (var localValueEnumerator = dobj.GetLocalValueEnumerator(); localValueEnumerator.MoveNext();)
            {
                var entry = localValueEnumerator.Current;

                if (entry.Property.Name.Equals("Tag"))
                {
                    if (entry.Value.ToString() == "Ask")
                    {
                        isBuy = false;
                        return true;
                    }
                    if (entry.Value.ToString() == "Bid")
                    {
                        isBuy = true;
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
