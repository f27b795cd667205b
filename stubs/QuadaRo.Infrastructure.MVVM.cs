// Replacement for the maker's MVVM framework QuadaRo.Infrastructure.MVVM, which cannot be had here:
// only the members that the trade bar calls. ViewAwareStatus and MessageBoxService are plain stand-ins
// for the framework's WPF services: the view tells the status that it has loaded, and the message box
// writes the error out and keeps it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace QuadaRo.Infrastructure.MVVM.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, args);
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}

namespace QuadaRo.Infrastructure.MVVM.Utilities
{
    public static class ObservableHelper
    {
        public static PropertyChangedEventArgs CreateArgs<T>(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;

            return new PropertyChangedEventArgs(((MemberExpression)body).Member.Name);
        }
    }
}

namespace QuadaRo.Infrastructure.MVVM.Messaging
{
    public class Mediator
    {
        private static readonly Mediator _instance = new Mediator();
        private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

        public static Mediator Instance
        {
            get { return _instance; }
        }

        public void RegisterHandler<T>(string message, Action<T> handler)
        {
            List<Delegate> handlers;
            if (!_handlers.TryGetValue(message, out handlers))
                _handlers[message] = handlers = new List<Delegate>();

            handlers.Add(handler);
        }

        public void UnregisterHandler<T>(string message, Action<T> handler)
        {
            List<Delegate> handlers;
            if (_handlers.TryGetValue(message, out handlers))
                handlers.Remove(handler);
        }

        public void NotifyColleagues<T>(string message, T args)
        {
            List<Delegate> handlers;
            if (!_handlers.TryGetValue(message, out handlers))
                return;

            foreach (Action<T> handler in handlers.ToArray())
                handler(args);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}

namespace QuadaRo.Infrastructure.MVVM.Commands
{
    public class SimpleCommand<T1, T2> : ICommand
    {
        private readonly Func<T1, bool> _canExecute;
        private readonly Action<T2> _execute;

        public SimpleCommand(Func<T1, bool> canExecute, Action<T2> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute((T1)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T2)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}

namespace QuadaRo.Infrastructure.MVVM.Services.Interfaces
{
    public interface IViewAwareStatus
    {
        event Action ViewLoaded;

        void Close();
    }

    public interface IMessageBoxService
    {
        void ShowError(string message);
    }

    public interface IUIVisualizerServiceEx
    {
    }
}

namespace QuadaRo.Infrastructure.MVVM.Services
{
    using QuadaRo.Infrastructure.MVVM.Services.Interfaces;

    public class ViewAwareStatus : IViewAwareStatus
    {
        public event Action ViewLoaded;

        public bool IsClosed { get; private set; }

        public void Loaded()
        {
            Action handler = ViewLoaded;
            if (handler != null)
                handler();
        }

        public void Close()
        {
            IsClosed = true;
        }
    }

    public class MessageBoxService : IMessageBoxService
    {
        private readonly List<string> _errors = new List<string>();

        public IList<string> Errors
        {
            get { return _errors; }
        }

        public void ShowError(string message)
        {
            _errors.Add(message);
            Console.WriteLine("Error: " + message);
        }
    }
}
