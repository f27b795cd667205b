/*
 * Wraps one account identifier for binding, raising a property-changed notification only when a
 * different value is assigned.
 */
using System.ComponentModel;
using QuadaRo.Infrastructure.MVVM.Utilities;
using QuadaRo.Infrastructure.MVVM.ViewModels;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class AccountViewModel : ViewModelBase
    {
        #region fields

        private string _accountId;
        #endregion fields

        #region properties

        public string AccountId
        {
            get => _accountId;
            set
            {
                // Comparing first skips the notification when the same string is set again, so
                // bindings are not refreshed needlessly.
                if (_accountId != value)
                {
                    _accountId = value;
                    NotifyPropertyChanged(_accountIdArgs);
                }
            }
        }
        #endregion properties

        #region constructors

        public AccountViewModel()
        {
        }
        #endregion constructors

        #region property args

        /// <summary>
        /// Built once for the type from the AccountId property expression and shared by every
        /// instance on each notification.
        /// </summary>
        static private PropertyChangedEventArgs _accountIdArgs
            = ObservableHelper.CreateArgs<AccountViewModel>(x => x.AccountId);
        #endregion property args
    }
}
