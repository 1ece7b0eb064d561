// Stand-in for the phone platform under Xamarin.Forms (no platform backend is served): the
// services that Xamarin.Forms asks the platform for, with no screen behind them. Work meant for
// the main thread runs at once on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyrotor.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GARRILIX.Platform
{
    public class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => new TimerTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : size == NamedSize.Small ? 12 : 16;
        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the platform stand-in");
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public void QuitApplication() { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
        }

        class TimerTicker : Ticker
        {
            Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);
            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in settings.json in the app's local storage folder, each value
    /// with the type it was saved with, so that it comes back as that type.
    /// </summary>
    public class PropertiesDeserializer : IDeserializer
    {
        public const string FileName = "settings.json";

        static string FilePath => Path.Combine(DependencyService.Get<ISQLite>().GetUserLocalStoragePath(), FileName);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var property in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                    properties[property.Name] = property.Value["Value"].ToObject(Type.GetType((string)property.Value["Type"], true));
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var json = new JObject(properties.Where(p => p.Value != null).Select(p =>
                new JProperty(p.Key, new JObject(new JProperty("Type", p.Value.GetType().FullName), new JProperty("Value", JToken.FromObject(p.Value))))));
            File.WriteAllText(FilePath, json.ToString());
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Answers Page.DisplayAlert and DisplayActionSheet as a person's tap would: with the reply
    /// that whoever drives the app has queued, else Cancel. An alert with one button is closed
    /// with that button and takes no reply. Each dialog is printed and kept in Shown.
    /// </summary>
    public static class Dialogs
    {
        static readonly object Subscriber = new object();
        static readonly Queue<string> Replies = new Queue<string>();
        public static readonly List<string> Shown = new List<string>();

        public static void Reply(string reply)
        {
            lock (Replies) Replies.Enqueue(reply);
        }

        static string NextReply()
        {
            lock (Replies) return Replies.Count > 0 ? Replies.Dequeue() : null;
        }

        internal static void Init()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                string reply = args.Accept == null ? args.Cancel : NextReply();
                bool accepted = reply != null && reply == args.Accept;
                Show($"[alert] {args.Title}: {args.Message} -> {(accepted ? args.Accept : args.Cancel)}");
                args.SetResult(accepted);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                string reply = NextReply();
                if (reply == null || !(args.Buttons.Contains(reply) || reply == args.Destruction))
                    reply = args.Cancel;
                Show($"[action sheet] {args.Title}: {string.Join(" | ", args.Buttons)} -> {reply}");
                args.SetResult(reply);
            });
        }

        static void Show(string text)
        {
            lock (Shown) Shown.Add(text);
            Console.WriteLine(text);
        }
    }

    public static class HostPlatform
    {
        static bool _initialized;

        /// <summary>What a platform head does before it creates the app.</summary>
        public static void Init()
        {
            if (_initialized) return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
            DependencyService.Register<ISQLite, Services.LocalSQLite>();
            DependencyService.Register<INetworkConnection, Services.NetworkConnection>();
            Dialogs.Init();
        }

        /// <summary>
        /// Starts the app as the platform does, taking each page on screen as it is shown (a page
        /// shows its alerts and action sheets only once it is on screen).
        /// </summary>
        public static void Start(Application app)
        {
            app.DescendantAdded += (s, e) => { if (e.Element is Page page) page.IsPlatformEnabled = true; };
            app.ModalPushing += (s, e) => OnScreen(e.Modal);
            app.SendStart();
        }

        static void OnScreen(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigationPage)
                foreach (Page child in navigationPage.Navigation.NavigationStack)
                    OnScreen(child);
        }
    }
}
