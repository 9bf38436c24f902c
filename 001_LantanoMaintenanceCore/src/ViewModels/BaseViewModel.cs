/*
 * Base view model that resolves the web service once per instance and exposes busy, loading and
 * error state for binding. ShowViewModelEx checks server accessibility before navigating, and
 * HandleException passes errors through CoreUtils.HandleException into the Error property.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Lantano.Maintenance.Core.Services;
using System;

namespace Lantano.Maintenance.Core.ViewModels
{
    public class BaseViewModel : MvxViewModel
    {      
        bool isBusy;
        string error;
        /// <summary>
        /// Starts true, so a new view model reports loading until a subclass sets it to false.
        /// </summary>
        bool isLoading = true;

        public BaseViewModel()
        {
            Service = Mvx.Resolve<IMmsWebService>();
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
                // Raising Self as well makes bindings on Self re-read both IsBusy and IsLoading.
                RaisePropertyChanged("Self");
            }
        }

		public bool IsLoading
		{
			get { return isLoading; }
			set
			{
				isLoading = value;
				RaisePropertyChanged("IsLoading");
				RaisePropertyChanged("Self");
			}
		}

        public string Error
        {
            get { return error; }
            protected set
            {
                error = value;
                RaisePropertyChanged("Error");
            }
        }

        public bool ErrorWhileCreating { get; protected set; }

        public BaseViewModel Self
        {
            get { return this; } // special for binding to show/hide something on basis of IsLoading or IsBusy
        }


        internal IMmsWebService Service { get; }

        public virtual void Refresh(bool isNew)
        {
            // Do nothing
        }

        /// <summary>
        /// IsBusy is set before the lambda runs and reset in finally, so it is false both before
        /// navigation and after a failed check. On failure Error is set and no navigation happens.
        /// </summary>
        protected void ShowViewModelEx<TViewModel>(object parameterValuesObject = null) where TViewModel : BaseViewModel
        {
            Action action = async () =>
            {
                try
                {
                    await Service.CheckAccessibility();    
                }
                catch (Exception x)
                {
                    HandleException(x, false);
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
                ShowViewModel<TViewModel>(parameterValuesObject);
            };

            IsBusy = true;
            action();
        }



        /// <summary>
        /// ErrorWhileCreating is set before Error changes, so handlers of the Error change see the
        /// matching flag.
        /// </summary>
        internal void HandleException(Exception x, bool errorWhileCreating)
        {
            ErrorWhileCreating = errorWhileCreating;
            CoreUtils.HandleException(x, s => Error = s);
        }
    }
}
