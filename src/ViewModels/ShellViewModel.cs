/*
 * Lists the trade bar layouts available for the current asset class. The asset class comes from
 * AssetClassChanged messages sent through the Mediator. Each read of Layouts queries the
 * composition container for exported user controls of contract TradeBarType. It keeps those whose
 * AssetClass metadata matches, ignoring case, as id and display name pairs, then releases the
 * exports. Dispose unregisters the message handler.
 */
using System;
using System.Collections.Generic;
using MEFedMVVM.ViewModelLocator;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.Hosting;

using QuadaRo.Infrastructure.MVVM.ViewModels;
using QuadaRo.Infrastructure.MVVM.Messaging;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    /// <summary>
    /// NonShared means every request for this view model creates a new instance, each with its own
    /// handler registration.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ShellViewModel")]
    public class ShellViewModel : ViewModelBase
    {
        private string _currentAssetClass;
        private List<KeyValuePair<string, string>> _layouts;
        public List<KeyValuePair<string, string>> Layouts 
        { 
            // Every read rebuilds the list, clearing and refilling the same List instance. A
            // caller holding an earlier reference sees it change, and changing the asset class
            // raises no notification until Layouts is read again.
            get 
            {
                UpdateLayouts();
                return _layouts; 
            }
            private set 
            { 
                if (_layouts != value) 
                    _layouts = value; 
            } 
        }
        #region Constructor

        public ShellViewModel()
        {
            Layouts = new List<KeyValuePair<string, string>>();            
            _currentAssetClass = string.Empty;

            Mediator.Instance.RegisterHandler<string>("AssetClassChanged", OnNotifyAssetClassChanged);
        }

        #endregion

        #region IDisposable Members

        protected override void OnDispose()
        {
            base.OnDispose();
            Mediator.Instance.UnregisterHandler<string>("AssetClassChanged", OnNotifyAssetClassChanged);
        }

        #endregion


        [MediatorMessageSink("AssetClassChanged")]
        private void OnNotifyAssetClassChanged(string assetClass)
        {
            // The field is replaced only when the value differs ignoring case, so a change in case
            // alone keeps the earlier spelling.
            if(!string.Equals(_currentAssetClass, assetClass, StringComparison.OrdinalIgnoreCase))
            {
                _currentAssetClass = assetClass;
            }            
        }

        private void UpdateLayouts()
        {
            // These names and types go into the import definition as required metadata, so
            // returned exports carry all three keys as strings and the indexer casts below can
            // find them.
            List<KeyValuePair<string, Type>> contractParams = new List<KeyValuePair<string, Type>>();            
            contractParams.Add(new KeyValuePair<string, Type>("DisplayName", typeof(String)));
            contractParams.Add(new KeyValuePair<string, Type>("Id", typeof(String)));
            contractParams.Add(new KeyValuePair<string, Type>("AssetClass", typeof(String)));
            CompositionContainer container = LocatorBootstrapper.EnsureLocatorBootstrapper();
            IEnumerable<Export> exports = container.GetExports(new ContractBasedImportDefinition("TradeBarType",
                                                                                                 "System.Windows.Controls.UserControl",
                                                                                                 contractParams,
                                                                                                 ImportCardinality.
                                                                                                     ZeroOrMore,
                                                                                                 false,
                                                                                                 false,
                                                                                                 CreationPolicy.NonShared));
            _layouts.Clear();
            foreach (Export export in exports)
            {
                // Matching ignores case, so an export marked with the same asset class in any
                // letter case is listed.
                if (string.Equals((string)export.Metadata["AssetClass"], _currentAssetClass, StringComparison.OrdinalIgnoreCase))
                {   
                    _layouts.Add(new KeyValuePair<string, string>((string)export.Metadata["Id"],(string)export.Metadata["DisplayName"]));
                }                
            }

            // Releasing each export hands its non-shared parts back to the container, and the
            // layout list keeps only the metadata strings.
            foreach (Export export in exports)
                container.ReleaseExport(export);           
                
        }       
    }
}
