/*
 * Adapts typed handler events to ICommand, casting the untyped parameter to TParam before invoking
 * subscribers.
 */
using System;
using System.Windows.Input;


namespace Checker.Lib.Reactive
{
    public class ReactiveCommand<TParam> : ICommand
    {
        public delegate bool TCanExecute(TParam parameter);
        public delegate void TExecute(TParam parameter);

        private EventHandler? _CanExecuteChanged;

        event EventHandler? ICommand.CanExecuteChanged
        {
            add { _CanExecuteChanged += value; }
            remove { _CanExecuteChanged -= value; }
        }
        public event TCanExecute? CanExecute;

        bool ICommand.CanExecute(object? parameter)
        {
            // With no handler this returns false; with several handlers, the last subscriber's
            // result decides. A parameter of the wrong type throws InvalidCastException here.
            return this.CanExecute?.Invoke((TParam)(parameter ?? default(TParam))!) == true;
        }

        public event TExecute? Execute;

        void ICommand.Execute(object? parameter)
        {
            if (parameter is null)
                parameter = default(TParam);

            // A null parameter becomes default(TParam), so a value-type parameter arrives as its
            // default; any other type throws.
            if (parameter is not null && (parameter is not TParam))
                throw new InvalidOperationException($"MUST {typeof(TParam).FullName} but was {parameter.GetType().FullName}");

            this.Execute?.Invoke((TParam)parameter!);
        }
    }
}
