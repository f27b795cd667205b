/*
 * Carries an error message to event handlers through a public field that starts out null.
 */
using System;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class ErrorMessageEventArgs : EventArgs
    {
        #region constructors

        public ErrorMessageEventArgs()
        {
        }
        #endregion constructors

        #region fields

        public String Error;
        #endregion fields
    }    
}
