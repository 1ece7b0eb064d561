/*
 * Base class for Prism view models. It exposes bindable IsBusy, CanNavigate and VmIsVisible flags
 * and keeps protected navigation, event aggregator and dialog service fields that are not set
 * here. It gives empty or flag-only defaults for Prism's navigation and destroy callbacks and for
 * the view appearance hooks.
 */
using System;

using Prism.Mvvm;
using Prism.Navigation;
using Prism.Events;
using Prism.Services;

namespace Cyrotor.ViewModels {
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible {
        public    bool                  _isBusy = false;
        private   bool                  _canNavigate = true;
        bool                            _isVisible;
        protected INavigationService     _navigationService;
        protected IEventAggregator      _eventAggregator;
        protected IPageDialogService    _pageDialogService;

        public bool IsBusy {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool CanNavigate {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

		/// <summary>
		/// CanNavigate is false while NavigateAsync runs, so anything bound to it can block a
		/// second navigation until the first completes.
		/// </summary>
		async void Navigate(string target) {
			CanNavigate = false;
			await _navigationService.NavigateAsync(target);
			CanNavigate = true;
		}

        public bool VmIsVisible {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        // Base class implementations - do nothing
        public virtual void OnNavigatedFrom(NavigationParameters parameters) {
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters) {
        }
        public virtual void OnNavigatingTo(NavigationParameters parameters) {
        }

        public virtual void ViewIsAppearing(string page = "") {
            VmIsVisible = true;
        }
        public virtual void ViewIsDisappearing() {
            VmIsVisible = false;
        }
        /// <summary>
        /// The base marks the view model hidden and returns false; overrides decide their own
        /// return value.
        /// </summary>
        public virtual bool DeviceNavigateBackRequest() {
            VmIsVisible = false;
            return false;
        }

        public virtual void Destroy() {
        }
    }
}
