// Stand-in for Prism.Navigation (Prism is not served here): navigation by registered page name on
// Xamarin.Forms' own navigation stacks, with the view models told of each step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Prism's NavigationMode also has Forward and Refresh; only Back and New exist in this stub.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New,
    }

    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _entries = new Dictionary<string, object>();
        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public void Add(string key, object value) => _entries.Add(key, value);
        public bool ContainsKey(string key) => _entries.ContainsKey(key);
        public ICollection<string> Keys => _entries.Keys;
        /// <summary>
        /// A missing key throws KeyNotFoundException in this stub, whereas Prism's
        /// NavigationParameters indexer gives null.
        /// </summary>
        public object this[string key] => _entries[key];

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this NavigationParameters parameters) => parameters.Mode;
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);
        void OnNavigatedTo(NavigationParameters parameters);
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task<bool> NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    /// <summary>
    /// One instance a page (or one for the application, with no page): relative navigation starts
    /// from the page that the service belongs to.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly Func<string, Page> _createPage;
        readonly Page _page;

        public PageNavigationService(Func<string, Page> createPage, Page page)
        {
            _createPage = createPage;
            _page = page;
        }

        public async Task<bool> NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            parameters.Mode = NavigationMode.New;
            string[] segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Page target = null;
            for (int i = segments.Length - 1; i >= 0; i--)
            {
                Page page = _createPage(segments[i]);
                if (page is NavigationPage navigationPage && target != null)
                    await navigationPage.PushAsync(target, false);
                target = target == null || page is NavigationPage ? page : throw new ArgumentException("Only NavigationPage can hold a page: " + name);
            }
            Page shown = PageUtilities.GetCurrentPage(target);
            Invoke<INavigationAware>(shown, v => v.OnNavigatingTo(parameters));
            Page from = PageUtilities.GetCurrentPage(Application.Current.MainPage == null ? null : PageUtilities.GetTopPage());
            if (_page == null || name.StartsWith("/"))
            {
                Application.Current.MainPage = target;
            }
            else if (useModalNavigation != true && _page.Parent is NavigationPage owner)
            {
                await owner.PushAsync(target, animated);
            }
            else
            {
                await _page.Navigation.PushModalAsync(target, animated);
            }
            if (from != null)
                Invoke<INavigationAware>(from, v => v.OnNavigatedFrom(parameters));
            Invoke<INavigationAware>(shown, v => v.OnNavigatedTo(parameters));
            return true;
        }

        public async Task<bool> GoBackAsync(NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            parameters = parameters ?? new NavigationParameters();
            parameters.Mode = NavigationMode.Back;
            Page removed;
            if (useModalNavigation != true && _page.Parent is NavigationPage owner && owner.Navigation.NavigationStack.Count > 1)
            {
                removed = await owner.PopAsync(animated);
            }
            else if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                removed = await Application.Current.MainPage.Navigation.PopModalAsync(animated);
            }
            else
            {
                return false;
            }
            Page shown = PageUtilities.GetCurrentPage(PageUtilities.GetTopPage());
            Invoke<INavigationAware>(PageUtilities.GetCurrentPage(removed), v => v.OnNavigatedFrom(parameters));
            Invoke<INavigationAware>(shown, v => v.OnNavigatedTo(parameters));
            foreach (Page page in removed is NavigationPage np ? np.Navigation.NavigationStack.Reverse().Append(removed) : new[] { removed })
                Invoke<IDestructible>(page, v => v.Destroy());
            return true;
        }

        static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page?.BindingContext is T viewModel)
                action(viewModel);
        }
    }

    public static class PageUtilities
    {
        /// <summary>The page on top: the last modal page, else the application's main page.</summary>
        public static Page GetTopPage()
        {
            Page main = Application.Current.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        /// <summary>The page a person sees inside <paramref name="page"/>.</summary>
        public static Page GetCurrentPage(Page page)
        {
            // This stub unwraps only NavigationPage, whereas Prism's GetCurrentPage also looks
            // inside tabbed and master-detail pages.
            return page is NavigationPage navigationPage ? GetCurrentPage(navigationPage.CurrentPage) : page;
        }
    }
}
