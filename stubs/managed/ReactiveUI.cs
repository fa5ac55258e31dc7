// Stand-in for the ReactiveUI 4 members the rewards module calls (ReactiveUI 4 is not served here,
// and the current ReactiveUI has another API), built on System.Reactive: a notifying object, its
// property observation and observable-backed properties, and the commands.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;

namespace ReactiveUI
{
    public class ReactiveObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A property's value as an observation of it saw it.</summary>
    public interface IObservedChange<out TSender, out TValue>
    {
        TSender Sender { get; }

        string PropertyName { get; }

        TValue Value { get; }
    }

    internal sealed class ObservedChange<TSender, TValue> : IObservedChange<TSender, TValue>
    {
        public ObservedChange(TSender sender, string propertyName, TValue value)
        {
            Sender = sender;
            PropertyName = propertyName;
            Value = value;
        }

        public TSender Sender { get; private set; }

        public string PropertyName { get; private set; }

        public TValue Value { get; private set; }
    }

    public static class ReactiveObjectExtensions
    {
        /// <summary>Sets the field and raises the change under the calling property's name when the value differs.</summary>
        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj This, ref TRet backingField, TRet newValue,
            [CallerMemberName] string propertyName = null) where TObj : ReactiveObject
        {
            // The setter raises only PropertyChanged, and the stub has no PropertyChanging event.
            // ReactiveUI's ReactiveObject also raises PropertyChanging before the field is set.
            if (!Equals(backingField, newValue))
            {
                backingField = newValue;
                This.RaisePropertyChanged(propertyName);
            }

            return newValue;
        }

        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj This, Expression<Func<TObj, TRet>> property,
            ref TRet backingField, TRet newValue) where TObj : ReactiveObject
        {
            return This.RaiseAndSetIfChanged(ref backingField, newValue, PropertyName(property));
        }

        /// <summary>
        /// The property's current value at once, then its value after each change the sender
        /// notifies; a failing read ends the observation with that error.
        /// </summary>
        public static IObservable<TRet> WhenAny<TSender, TTarget, TRet>(this TSender This,
            Expression<Func<TSender, TTarget>> property, Func<IObservedChange<TSender, TTarget>, TRet> selector)
        {
            // Only the outermost member's name is used, and only the sender's own notifications
            // are watched. So a chain such as x => x.A.B reacts only to a change named B raised on
            // the sender, unlike ReactiveUI, which follows each link of the chain.
            var name = PropertyName(property);
            var getter = property.Compile();
            return Observable.Create<TRet>(observer =>
            {
                Action push = () =>
                {
                    TRet value;
                    try
                    {
                        value = selector(new ObservedChange<TSender, TTarget>(This, name, getter(This)));
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }

                    observer.OnNext(value);
                };
                push();
                var notifying = This as INotifyPropertyChanged;
                if (notifying == null)
                {
                    return Disposable.Empty;
                }

                PropertyChangedEventHandler handler = (sender, args) =>
                {
                    if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                    {
                        push();
                    }
                };
                notifying.PropertyChanged += handler;
                return Disposable.Create(() => notifying.PropertyChanged -= handler);
            });
        }

        /// <summary>A property that follows the observable, raising its change on the source object.</summary>
        public static ObservableAsPropertyHelper<TRet> ToProperty<TObj, TRet>(this IObservable<TRet> This, TObj source,
            Expression<Func<TObj, TRet>> property, TRet initialValue = default(TRet)) where TObj : ReactiveObject
        {
            var name = PropertyName(property);
            return new ObservableAsPropertyHelper<TRet>(This, _ => source.RaisePropertyChanged(name), initialValue);
        }

        private static string PropertyName(LambdaExpression property)
        {
            var member = property.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property");
            }

            return member.Member.Name;
        }
    }

    /// <summary>Holds the latest value of an observable; its errors go to ThrownExceptions.</summary>
    public sealed class ObservableAsPropertyHelper<T> : IDisposable
    {
        private readonly Subject<Exception> _thrownExceptions = new Subject<Exception>();
        private readonly IDisposable _subscription;
        private T _value;

        public ObservableAsPropertyHelper(IObservable<T> observable, Action<T> onChanged, T initialValue = default(T))
        {
            _value = initialValue;
            // Values and onChanged run on whatever thread the observable emits on. ReactiveUI 4
            // hands them to a scheduler, by default its UI-thread scheduler.
            _subscription = observable.DistinctUntilChanged().Subscribe(
                x =>
                {
                    _value = x;
                    onChanged(x);
                },
                _thrownExceptions.OnNext);
        }

        public T Value => _value;

        public IObservable<Exception> ThrownExceptions => _thrownExceptions;

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}

namespace ReactiveUI.Xaml
{
    public interface IReactiveCommand : ICommand, IObservable<object>
    {
        IObservable<Exception> ThrownExceptions { get; }
    }

    public interface IReactiveAsyncCommand : IReactiveCommand
    {
        IObservable<int> ItemsInflight { get; }

        IObservable<Unit> AsyncStartedNotification { get; }

        IObservable<Unit> AsyncCompletedNotification { get; }

        IObservable<TResult> RegisterAsyncObservable<TResult>(Func<object, IObservable<TResult>> calculationFunc);
    }

    /// <summary>
    /// A command whose executions are an observable of their parameters; it can execute while its
    /// condition's latest value is true, and a subscriber's failure goes to ThrownExceptions.
    /// </summary>
    public class ReactiveCommand : IReactiveCommand
    {
        private readonly Subject<object> _executed = new Subject<object>();
        private readonly Subject<Exception> _thrownExceptions = new Subject<Exception>();
        private bool _canExecute = true;

        public ReactiveCommand(IObservable<bool> canExecute = null)
        {
            if (canExecute != null)
            {
                canExecute.Subscribe(
                    x =>
                    {
                        _canExecute = x;
                        RaiseCanExecuteChanged();
                    },
                    ReportException);
            }
        }

        public event EventHandler CanExecuteChanged;

        public IObservable<Exception> ThrownExceptions => _thrownExceptions;

        public virtual bool CanExecute(object parameter) => _canExecute;

        public void Execute(object parameter)
        {
            try
            {
                _executed.OnNext(parameter);
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }

        public IDisposable Subscribe(IObserver<object> observer) => _executed.Subscribe(observer);

        protected void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void ReportException(Exception exception)
        {
            _thrownExceptions.OnNext(exception);
        }
    }

    /// <summary>
    /// A command that runs each registered asynchronous function on execution, one execution at a
    /// time: it tells how many are in flight, when each starts and ends (failed ones too), and
    /// passes their failures to ThrownExceptions.
    /// </summary>
    public class ReactiveAsyncCommand : ReactiveCommand, IReactiveAsyncCommand
    {
        private readonly BehaviorSubject<int> _itemsInflight = new BehaviorSubject<int>(0);
        private readonly Subject<Unit> _started = new Subject<Unit>();
        private readonly Subject<Unit> _completed = new Subject<Unit>();
        private int _inflight;

        public ReactiveAsyncCommand(IObservable<bool> canExecute = null)
            : base(canExecute)
        {
        }

        public IObservable<int> ItemsInflight => _itemsInflight;

        public IObservable<Unit> AsyncStartedNotification => _started;

        public IObservable<Unit> AsyncCompletedNotification => _completed;

        /// <summary>
        /// Concurrency is fixed at one execution here. ReactiveUI 4's async command takes a maximum
        /// concurrency, which defaults to one.
        /// </summary>
        public override bool CanExecute(object parameter) => base.CanExecute(parameter) && Volatile.Read(ref _inflight) == 0;

        public IObservable<TResult> RegisterAsyncObservable<TResult>(Func<object, IObservable<TResult>> calculationFunc)
        {
            var results = new Subject<TResult>();
            this.Subscribe(parameter =>
            {
                ChangeInflight(1);
                _started.OnNext(Unit.Default);
                Action finish = () =>
                {
                    ChangeInflight(-1);
                    _completed.OnNext(Unit.Default);
                };
                try
                {
                    calculationFunc(parameter).Subscribe(results.OnNext, e =>
                    {
                        ReportException(e);
                        finish();
                    }, finish);
                }
                catch (Exception e)
                {
                    ReportException(e);
                    finish();
                }
            });
            return results;
        }

        private void ChangeInflight(int change)
        {
            _itemsInflight.OnNext(Interlocked.Add(ref _inflight, change));
            RaiseCanExecuteChanged();
        }
    }

    public static class ReactiveCommandExtensions
    {
        /// <summary>A command that can execute while the observable's latest value is true.</summary>
        public static ReactiveCommand ToCommand(this IObservable<bool> This)
        {
            return new ReactiveCommand(This);
        }

        /// <summary>Executes the command with each value, when it can execute.</summary>
        public static IDisposable InvokeCommand<T>(this IObservable<T> This, ICommand command)
        {
            return This.Subscribe(x =>
            {
                if (command.CanExecute(x))
                {
                    command.Execute(x);
                }
            });
        }
    }
}
