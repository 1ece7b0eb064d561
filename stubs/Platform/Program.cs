// The host program: does what a platform head does (init, registrations, new App(), SendStart),
// prints the pages shown, and on Enter or end of input sends SendSleep and ends.
using System;
using System.Linq;
using System.Threading;
using Cyrotor.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;

namespace GARRILIX.Platform
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostPlatform.Init();
            var app = new App();
            HostPlatform.Start(app);
            WaitUntilIdle(TimeSpan.FromSeconds(30));
            Console.WriteLine(Describe(app));
            Console.In.ReadLine();
            app.SendSleep();
            return 0;
        }

        /// <summary>Waits until a page is shown and its view model is not busy.</summary>
        public static bool WaitUntilIdle(TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (DateTime.Now < end)
            {
                Thread.Sleep(100);
                var page = Application.Current.MainPage == null ? null : PageUtilities.GetCurrentPage(PageUtilities.GetTopPage());
                if (page != null && !(page.BindingContext is ViewModelBase vm && vm.IsBusy))
                    return true;
            }
            return false;
        }

        /// <summary>The page stack shown, then the texts of the page on top.</summary>
        public static string Describe(Application app)
        {
            var main = app.MainPage;
            var stack = (main is NavigationPage np ? np.Navigation.NavigationStack.ToList() : new[] { main }.ToList())
                .Concat(main.Navigation.ModalStack.Select(PageUtilities.GetCurrentPage));
            var top = PageUtilities.GetCurrentPage(PageUtilities.GetTopPage());
            return "Pages: " + string.Join(" > ", stack.Select(p => p.GetType().Name)) + Environment.NewLine
                + string.Join(Environment.NewLine, Texts(top).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => "  " + t.Replace("\n", " / ")));
        }

        static System.Collections.Generic.IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is Label label) yield return label.Text;
            if (element is Button button) yield return "[" + button.Text + "]";
            if (element is ListView list)
            {
                foreach (var cell in list.TemplatedItems)
                    foreach (var text in Texts((cell as ViewCell)?.View))
                        yield return text;
            }
            if (element != null)
                foreach (var child in ((IElementController)element).LogicalChildren)
                    foreach (var text in Texts(child))
                        yield return text;
        }
    }
}
