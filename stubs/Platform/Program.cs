// The host program: does what a platform head does (init, registrations, new App(), SendStart) and
// prints the page shown. Then it takes a person's input, one line at a time, printing the page
// after each: "tap TEXT" taps the button, label or list row showing TEXT; "set NAME VALUE" types
// into the entry NAME, picks VALUE in the picker NAME or sets the time or date picker NAME;
// "reply TEXT" answers the next alert or action sheet. Enter or end of input sends SendSleep and ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cyrotor.Controls;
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
            string line;
            while (!string.IsNullOrWhiteSpace(line = Console.In.ReadLine()))
            {
                try { Act(line.Trim()); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
                Thread.Sleep(200);
                WaitUntilIdle(TimeSpan.FromSeconds(30));
                Console.WriteLine(Describe(app));
            }
            app.SendSleep();
            return 0;
        }

        static Page Top => PageUtilities.GetCurrentPage(PageUtilities.GetTopPage());

        static void Act(string line)
        {
            string[] words = line.Split(' ', 3);
            string rest = line.Substring(words[0].Length).Trim();
            if (words[0] == "reply")
                Dialogs.Reply(rest);
            else if (words[0] == "tap")
                Tap(Shown(Top).First(e => Texts(e, false).Any(t => t != null && t.Contains(rest)) && (e is Button || e is LabelEx || e is ListView)), rest);
            else if (words[0] == "set" && words.Length == 3)
                Set((words[1].StartsWith("#") ? Unnamed(Top).ElementAtOrDefault(int.Parse(words[1].Substring(1)) - 1) : Top.FindByName<Element>(words[1]))
                    ?? throw new ArgumentException("No element is named " + words[1]), words[2]);
            else
                throw new ArgumentException("tap TEXT | set NAME VALUE | reply TEXT");
        }

        static void Tap(Element element, string text)
        {
            if (element is Button button) button.SendClicked();
            else if (element is ListView list)
            {
                var cells = list.TemplatedItems.ToList();
                int row = cells.FindIndex(c => Texts(((ViewCell)c).View, true).Any(t => t != null && t.Contains(text)));
                list.NotifyRowTapped(row, cells[row]);
            }
            else ((TapGestureRecognizer)((View)element).GestureRecognizers[0]).SendTapped((View)element);
        }

        static void Set(Element element, string value)
        {
            if (element is InputView input) input.Text = value;
            else if (element is Picker picker) picker.SelectedIndex = picker.Items.ToList().FindIndex(i => i.Contains(value));
            else if (element is TimePickerEx time) time.TimeValue = DateTime.Parse(value, CultureInfo.InvariantCulture).TimeOfDay;
            else if (element is DatePicker date) date.Date = DateTime.Parse(value, CultureInfo.InvariantCulture);
            else throw new ArgumentException("Nothing to set in " + element.GetType().Name);
        }

        /// <summary>Waits until a page is shown and its view model is not busy.</summary>
        public static bool WaitUntilIdle(TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (DateTime.Now < end)
            {
                Thread.Sleep(100);
                var page = Application.Current.MainPage == null ? null : Top;
                if (page != null && !(page.BindingContext is ViewModelBase vm && vm.IsBusy))
                    return true;
            }
            return false;
        }

        static Dictionary<object, string> Names(Page page) => page.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(f => typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) != null).ToDictionary(f => f.GetValue(page), f => f.Name);

        /// <summary>The entries shown that have no name (the cells of a grid), called #1, #2... in order.</summary>
        static List<Element> Unnamed(Page page)
        {
            var names = Names(page);
            return Shown(page).Where(e => e is InputView && !names.ContainsKey(e)).ToList();
        }

        /// <summary>The page stack shown, then the texts of the page on top, inputs as NAME=value.</summary>
        public static string Describe(Application app)
        {
            var main = app.MainPage;
            var stack = (main is NavigationPage np ? np.Navigation.NavigationStack.ToList() : new[] { main }.ToList())
                .Concat(main.Navigation.ModalStack.Select(PageUtilities.GetCurrentPage));
            var top = Top;
            var names = Names(top);
            var unnamed = Unnamed(top);
            foreach (var e in unnamed) names[e] = "#" + (unnamed.IndexOf(e) + 1);
            var texts = Shown(top).SelectMany(e => e is InputView || e is Picker || e is DatePicker || e is TimePickerEx
                ? (names.TryGetValue(e, out string name) ? new[] { name + "=" + Value(e) } : new string[0])
                : Texts(e, false));
            return "Pages: " + string.Join(" > ", stack.Select(p => p.GetType().Name)) + Environment.NewLine
                + string.Join(Environment.NewLine, texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => "  " + t.Replace("\r", "").Replace("\n", " / ")));
        }

        static string Value(Element e) => e is InputView input ? input.Text : e is Picker picker ? picker.SelectedItem == null ? "" : picker.Items[picker.SelectedIndex]
            : e is DatePicker date ? date.Date.ToString("yyyy-MM-dd") : DateTime.Today.Add(((TimePickerEx)e).TimeValue < TimeSpan.Zero ? TimeSpan.Zero : ((TimePickerEx)e).TimeValue).ToString("HH:mm");

        /// <summary>The visible elements, parents first; the inside of an input is left out.</summary>
        static IEnumerable<Element> Shown(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            if (element is TimePickerEx || element is ListView)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var shown in Shown(child))
                    yield return shown;
        }

        static IEnumerable<string> Texts(Element element, bool deep)
        {
            if (element is Button button) yield return "[" + button.Text + "]";
            else if (element is Label label) yield return label.Text;
            else if (element is ListView list)
                foreach (var cell in list.TemplatedItems.OfType<ViewCell>())
                    yield return "- " + string.Join(" | ", Shown(cell.View).SelectMany(e => Texts(e, false)).Where(t => !string.IsNullOrWhiteSpace(t)));
            if (deep)
                foreach (var child in Shown(element).Skip(1))
                    foreach (var text in Texts(child, false))
                        yield return text;
        }
    }
}
