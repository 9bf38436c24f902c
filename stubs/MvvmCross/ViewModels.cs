// Replacement of MvvmCross 5's view-model layer (MvvmCross.Core.ViewModels): notification, navigation requests,
// view-model loading by the Init/Start convention, commands and the app start. Called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Input;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        public void RaisePropertyChanged(string whichProperty)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>An empty name tells listeners that every property may have changed.</summary>
        public virtual void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>Raised on the UI thread (MvxMainThread).</summary>
        public virtual void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            MvxMainThread.Run(() => PropertyChanged?.Invoke(this, args));
        }
    }

    public interface IMvxViewModel
    {
        void Start();
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        /// <summary>Called by MvxViewModelLoader after Init.</summary>
        public virtual void Start()
        {
        }

        /// <summary>Hands a request for TViewModel, with the public properties of parameterValuesObject, to the view dispatcher.</summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), parameterValuesObject));
        }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, object parameterValuesObject)
        {
            ViewModelType = viewModelType;
            ParameterValues = new Dictionary<string, string>();
            if (parameterValuesObject == null)
                return;
            foreach (var p in parameterValuesObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = p.GetIndexParameters().Length == 0 ? p.GetValue(parameterValuesObject) : null;
                if (value != null)
                    ParameterValues[p.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public Type ViewModelType { get; set; }

        /// <summary>Navigation values by name, as invariant strings.</summary>
        public IDictionary<string, string> ParameterValues { get; set; }
    }

    /// <summary>Shows views for requests; set by the platform with Mvx.RegisterSingleton.</summary>
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
    }

    public static class MvxViewModelLoader
    {
        /// <summary>Creates the view model, calls its public Init with the request's values matched by parameter name, then Start.</summary>
        public static IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Activator.CreateInstance(request.ViewModelType);
            var init = request.ViewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init").OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            try
            {
                init?.Invoke(viewModel, init.GetParameters().Select(p => ReadValue(p, request.ParameterValues)).ToArray());
            }
            catch (TargetInvocationException x)
            {
                ExceptionDispatchInfo.Capture(x.InnerException).Throw();
            }
            viewModel.Start();
            return viewModel;
        }

        static object ReadValue(ParameterInfo parameter, IDictionary<string, string> values)
        {
            var type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
            string text = null;
            if (values == null || !values.TryGetValue(parameter.Name, out text) || text == null)
                return parameter.ParameterType.IsValueType && type == parameter.ParameterType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public class MvxCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Never raised in this stub, which has no RaiseCanExecuteChanged; MvvmCross's MvxCommand
        /// raises it through that method.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute();
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    /// <summary>Shows TViewModel through the view dispatcher, with hint as its navigation values.</summary>
    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start(object hint = null)
        {
            // The hint becomes the request's navigation values here, while MvvmCross 5's
            // MvxAppStart ignores a non-null hint and shows TViewModel with no values.
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), hint));
        }
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>Registers the IMvxAppStart (resolve it from Mvx) that shows TViewModel.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }
}
