/*
 * Describes one node of a menu tree: display text, an id, a checked state that raises change
 * notification, an optional command and a list of child nodes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using QuadaRo.Infrastructure.MVVM.ViewModels;
using System.Windows.Input;
using QuadaRo.Infrastructure.MVVM.Utilities;
using System.Linq.Expressions;

namespace QuadaRo.CustomTradeBar.Applications.ViewModels
{
    public class MenuItem : ViewModelBase
    {
        private static PropertyChangedEventArgs _checkedArgs = ObservableHelper.CreateArgs<MenuItem>(x => x.Checked);
        private bool _checked;

        public MenuItem(string text, string id)
        {
            Text = text;
            Id = id;

            // The setter of Children is private, so the tree is built by adding items to this
            // collection and never by replacing it.
            Children = new ObservableCollection<MenuItem>();
        }

        /// <summary>
        /// Text, Id and Command are plain auto-properties and raise no change notification when
        /// they are reassigned.
        /// </summary>
        public string Text { get; set; }
        public string Id { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    NotifyPropertyChanged(_checkedArgs);
                }
            }
        }

        public ObservableCollection<MenuItem> Children { get; private set; }

        public ICommand Command { get; set; }
    }
}
