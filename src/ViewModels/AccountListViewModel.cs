/*
 * An observable list of account view models; adding or removing items raises change notifications.
 */
using System.Collections.ObjectModel;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class AccountListViewModel : ObservableCollection<AccountViewModel>
    {
        #region constructors

        public AccountListViewModel()
        {
        }
        #endregion constructors
    }
}
