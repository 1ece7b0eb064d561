// Stand-in for Prism.Ioc and Prism.Unity's PrismApplication (Prism is not served here). Pages and
// view models come from a Unity container; each view model gets the navigation service of its page.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>(string name = null) where TView : Page;
        void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;
    }
}

namespace Prism
{
    public abstract class PrismApplicationBase : Application, IContainerRegistry
    {
        readonly Dictionary<string, (Type View, Type ViewModel)> _pages = new Dictionary<string, (Type, Type)>();
        bool _initialized;

        public IUnityContainer Container { get; } = new UnityContainer();
        protected INavigationService NavigationService { get; }

        protected PrismApplicationBase()
        {
            Container.RegisterSingleton<IPageDialogService, PageDialogService>();
            NavigationService = new PageNavigationService(CreatePage, null);
            RegisterTypes(this);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract void OnInitialized();

        /// <summary>
        /// OnInitialized runs when the platform starts the app, after the App constructor has
        /// loaded App.xaml, so that the first page finds the application's resources.
        /// </summary>
        protected override void OnStart()
        {
            if (_initialized) return;
            _initialized = true;
            OnInitialized();
        }

        void IContainerRegistry.RegisterForNavigation<TView>(string name) => _pages[name ?? typeof(TView).Name] = (typeof(TView), null);
        void IContainerRegistry.RegisterForNavigation<TView, TViewModel>(string name) => _pages[name ?? typeof(TView).Name] = (typeof(TView), typeof(TViewModel));

        Page CreatePage(string name)
        {
            if (!_pages.TryGetValue(name, out var entry))
                throw new KeyNotFoundException("No page is registered for navigation as " + name);
            var page = (Page)Activator.CreateInstance(entry.View);
            if (entry.ViewModel != null)
            {
                var navigationService = new PageNavigationService(CreatePage, page);
                page.BindingContext = Container.Resolve(entry.ViewModel, new DependencyOverride(typeof(INavigationService), navigationService));
            }
            return page;
        }
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
    }
}
