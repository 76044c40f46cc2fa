// Stand-in for Xamarin.Forms: Command and Command<T>, ICommand over delegates.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public Command(Action execute, Func<bool> canExecute = null)
            : this(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute, Func<T, bool> canExecute = null)
            : base(o => execute(Cast(o)), canExecute == null ? (Func<object, bool>)null : o => canExecute(Cast(o)))
        {
        }

        /// <summary>
        /// Null turns into default(T) and the command still runs. Xamarin.Forms instead treats null
        /// for a non-nullable value type as invalid: it skips Execute and returns false from
        /// CanExecute.
        /// </summary>
        static T Cast(object o) => o == null ? default : (T)BindingValueConverter.ConvertTo(o, typeof(T));
    }
}
