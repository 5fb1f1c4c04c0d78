// Replacement of the maker's presentation framework: written here from this module's callers, not
// the maker's code. Dialogs, commands and the navigation stack that screen models run on.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Presentation.View
{
    public enum EventLevel
    {
        Info,
        Warning,
        Error
    }

    public enum MessageDialogResult
    {
        OK
    }

    public enum SynchronizationBehavior
    {
        Default = 0,
        TaskContinuation,
        Asynchronous,
        IncomingAndOutgoingInvocation
    }

    /// <summary>
    /// Shows a message as one line "level: title: message" on the writer it was given, and answers OK.
    /// </summary>
    public class MessageDialog(TextWriter writer)
    {
        public Task<MessageDialogResult> ShowAsync(
            string message,
            string title = null,
            EventLevel level = EventLevel.Info,
            MessageDialogResult buttons = MessageDialogResult.OK)
        {
            writer.WriteLine($"{level}: {title}: {message}");
            return Task.FromResult(MessageDialogResult.OK);
        }
    }

    /// <summary>
    /// Runs its delegate on Execute and can always execute. This replacement accepts the
    /// synchronization behavior and the flag and ignores both; a failure of the delegate is
    /// written to the standard error.
    /// </summary>
    public class SynchronizedCommand : ICommand
    {
        private readonly Func<object, Task> execute;

        public SynchronizedCommand(Action execute, SynchronizationBehavior synchronizationBehavior = SynchronizationBehavior.Default, bool flag = false)
            : this(_ =>
            {
                execute();
                return Task.CompletedTask;
            }, synchronizationBehavior, flag)
        {
        }

        public SynchronizedCommand(Func<Task> execute, SynchronizationBehavior synchronizationBehavior = SynchronizationBehavior.Default, bool flag = false)
            : this(_ => execute(), synchronizationBehavior, flag)
        {
        }

        public SynchronizedCommand(Func<object, Task> execute, SynchronizationBehavior synchronizationBehavior = SynchronizationBehavior.Default, bool flag = false)
            => this.execute = execute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            try
            {
                await execute(parameter);
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
            }
        }
    }

    /// <summary>
    /// The stack of running screen models. A push runs the model and completes with its output
    /// when the model is popped or finishes.
    /// </summary>
    public class NavigationController
    {
        private readonly List<object> stack = [];

        /// <summary>
        /// The model on top of the stack, or null when it is empty.
        /// </summary>
        public object Top
        {
            get
            {
                lock (stack) return stack.LastOrDefault();
            }
        }

        public async Task<TOutput> PushAsync<TModel, TInput, TOutput>(PresenterBase<TModel, TInput, TOutput> presenter, TInput input)
            where TModel : PresentationModelBase<TInput, TOutput>
        {
            lock (stack) stack.Add(presenter.Model);
            try
            {
                return await presenter.Model.Run(input);
            }
            finally
            {
                lock (stack) stack.Remove(presenter.Model);
            }
        }

        public Task<bool> PopAsync<TInput, TOutput>(PresentationModelBase<TInput, TOutput> model)
            => PopAsync(model, default);

        /// <summary>
        /// Ends the model's run with the output; answers whether the model was on the stack.
        /// </summary>
        public async Task<bool> PopAsync<TInput, TOutput>(PresentationModelBase<TInput, TOutput> model, TOutput output)
        {
            bool onStack;
            lock (stack) onStack = stack.Remove(model);
            if (onStack)
            {
                await model.Complete(output);
            }

            return onStack;
        }
    }
}

namespace Solribex.Presentation.View.UseCase
{
    /// <summary>
    /// Base of a screen model that runs with an input and ends with an output.
    /// </summary>
    public abstract class PresentationModelBase<TInput, TOutput> : INotifyPropertyChanged, IDisposable
    {
        private TaskCompletionSource<TOutput> run;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal async Task<TOutput> Run(TInput input)
        {
            var current = run = new TaskCompletionSource<TOutput>(TaskCreationOptions.RunContinuationsAsynchronously);
            await OnRunStarting(input);
            return await current.Task;
        }

        internal async Task Complete(TOutput output)
        {
            await OnRunFinishing();
            run?.TrySetResult(output);
        }

        protected abstract Task OnRunStarting(TInput input);

        protected virtual Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>
        /// Ends the run with the output, which also takes the model off the navigation stack.
        /// </summary>
        protected Task Finish(TOutput output) => Complete(output);

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Holds the model the container made for one push.
    /// </summary>
    public class PresenterBase<TModel, TInput, TOutput>(TModel model)
        where TModel : PresentationModelBase<TInput, TOutput>
    {
        public TModel Model { get; } = model;
    }

    /// <summary>
    /// Resolves a new <typeparamref name="T"/> from the container on each call.
    /// </summary>
    public class Factory<T>(IServiceProvider provider)
    {
        public T Create() => provider.GetRequiredService<T>();
    }
}
