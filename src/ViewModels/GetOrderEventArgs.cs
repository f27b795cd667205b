/*
 * Event data carrying one Order through a public, writable field that stays null until something
 * assigns it.
 */
using System;

using QuadaRo.Domain.OX.Managed;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class GetOrderEventArgs : EventArgs
    {
        #region constructors

        public GetOrderEventArgs()
        {
        }
        #endregion constructors

        #region fields

        public Order  Order;
        #endregion fields
    }    
}
