// Stand-in for Prism.Commands (Prism is not served here): DelegateCommand with ObservesProperty.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        // Re-raises CanExecuteChanged whenever the property named by the expression changes on its owner.
        protected void Observe<TProp>(Expression<Func<TProp>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            string name = member.Member.Name;
            ((INotifyPropertyChanged)owner).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == name) RaiseCanExecuteChanged();
            };
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
        void ICommand.Execute(object parameter) => ExecuteCore(parameter);
        protected abstract bool CanExecuteCore(object parameter);
        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        /// <summary>
        /// Neither delegate is checked here, unlike Prism, whose constructor throws
        /// ArgumentNullException for a null delegate; Prism also offers a constructor taking only
        /// the execute action.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();

        public DelegateCommand ObservesProperty<TProp>(Expression<Func<TProp>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        protected override bool CanExecuteCore(object parameter) => CanExecute();
        protected override void ExecuteCore(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        /// <summary>
        /// The same null check that Prism makes is left out here too.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);

        public DelegateCommand<T> ObservesProperty<TProp>(Expression<Func<TProp>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        protected override bool CanExecuteCore(object parameter) => parameter is T || parameter == null ? CanExecute((T)parameter) : false;
        protected override void ExecuteCore(object parameter) => Execute((T)parameter);
    }
}
