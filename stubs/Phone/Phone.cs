// The phone's stand-in. Xamarin.Forms has no renderer on this machine, so this console program does
// the host's part: it sets up the platform, keeps Application.Properties in a JSON file between
// launches, starts WooTalk.App, prints the current page as text and takes a person's commands.
// Start: dotnet run --project stubs/Phone -- <properties file>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The app runs on one main thread, as on a phone: commands, async continuations, following the
    /// database and drawing the page all take their turn there.
    /// </summary>
    public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        const string Help = "commands: type N text, tap TEXT, pick TEXT, back, yes, no, an empty line, quit";

        readonly BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
        readonly Thread mainThread;
        readonly string propertiesFile;
        Application app;
        AlertArguments alert;
        bool busy;

        /// <summary>Where the phone prints: the console, or a test's own list.</summary>
        public Action<string> Output = Console.WriteLine;

        public static void Main(string[] args)
        {
            var phone = new Phone(args[0]);
            phone.Output(Help + "\n" + phone.Screen());
            string line;
            do
            {
                line = Console.ReadLine() ?? "quit";
                // Page changes and alerts print themselves, except while a command settles.
                phone.busy = true;
                phone.Do(line);
                Thread.Sleep(500);
                phone.busy = false;
                phone.Output(phone.Screen());
            } while (line != "quit");
        }

        public Phone(string propertiesFile)
        {
            this.propertiesFile = propertiesFile;
            mainThread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in mainQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Output("the app failed: " + ex);
                    }
                }
            }) { IsBackground = true };
            mainThread.Start();
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IDeserializer>(this);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                // A test may have started a newer phone; its alerts are not this one's.
                if (Application.Current == app)
                {
                    alert = args;
                    Changed();
                }
            });
            OnMain(() => app = new WooTalk.App());
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Follow();
                    Changed();
                }
            };
            Follow();
        }

        /// <summary>
        /// Queues the callback for the main thread, unlike the base SynchronizationContext, which
        /// hands it to the thread pool; Send is not overridden and still runs on the caller's
        /// thread.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            mainQueue.Add(() => callback(state));
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        T OnMain<T>(Func<T> function)
        {
            if (!IsInvokeRequired)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            mainQueue.Add(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        void Follow()
        {
            if (app.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Changed();
                navigation.Popped += (sender, e) => Changed();
            }
        }

        void Changed()
        {
            BeginInvokeOnMainThread(() =>
            {
                if (!busy)
                {
                    Output(Draw());
                }
            });
        }

        /// <summary>The page on top, made ready to send its alerts.</summary>
        Page CurrentPage()
        {
            var root = app.MainPage;
            root.IsPlatformEnabled = true;
            var page = root is NavigationPage navigation ? navigation.CurrentPage : root;
            page.IsPlatformEnabled = true;
            return page;
        }

        /// <summary>
        /// The page as text: labels, numbered editors, visible buttons, radio buttons with the checked
        /// one marked, a list's items drawn through its template and indented by the cell's left
        /// margin, and the open alert.
        /// </summary>
        public string Screen()
        {
            return OnMain(Draw);
        }

        string Draw()
        {
            var page = CurrentPage();
            var text = new StringBuilder("== " + page.GetType().Name + "\n");
            var editors = 0;
            foreach (var (element, indent) in Shown(page, 0))
            {
                text.Append(' ', indent).AppendLine(element switch
                {
                    Editor editor => $"{++editors}: " + (string.IsNullOrEmpty(editor.Text) ? $"({editor.Placeholder})" : editor.Text),
                    Button button => $"[{button.Text}]",
                    RadioButton radio => (radio.IsChecked ? "(x) " : "( ) ") + radio.Content,
                    _ => ((Label)element).Text
                });
            }
            if (alert != null)
            {
                text.AppendLine($"! {alert.Title}: {alert.Message} [{alert.Accept}/{alert.Cancel}] (yes/no)");
            }
            return text.ToString();
        }

        IEnumerable<(Element, int)> Shown(Element element, int indent)
        {
            if (element is VisualElement view && !view.IsVisible)
            {
                yield break;
            }
            if (element is Label || element is Editor || element is Button || element is RadioButton)
            {
                yield return (element, indent);
            }
            else if (element is ListView list)
            {
                foreach (var item in (list.ItemsSource ?? new object[0]).Cast<object>().ToList())
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    var cell = (ViewCell)template.CreateContent();
                    cell.BindingContext = item;
                    foreach (var shown in Shown(cell.View, indent + (int)cell.View.Margin.Left / 10))
                    {
                        yield return shown;
                    }
                }
            }
            else
            {
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                {
                    foreach (var shown in Shown(child, indent))
                    {
                        yield return shown;
                    }
                }
            }
        }

        /// <summary>Carries out one command of a person's.</summary>
        public void Do(string line)
        {
            OnMain(() => Carry(line));
        }

        bool Carry(string line)
        {
            var words = line.Split(' ', 3);
            var rest = line.Substring(words[0].Length).Trim();
            try
            {
                var shown = Shown(CurrentPage(), 0).Select(s => s.Item1).ToList();
                switch (words[0])
                {
                    case "type":
                        shown.OfType<Editor>().ElementAt(int.Parse(words[1]) - 1).Text = words.Length > 2 ? words[2] : "";
                        break;
                    case "tap":
                        ((IButtonController)shown.OfType<Button>().First(b => b.Text == rest)).SendClicked();
                        break;
                    case "pick":
                        shown.OfType<RadioButton>().First(r => Equals(r.Content, rest)).IsChecked = true;
                        break;
                    case "back":
                        app.MainPage.SendBackButtonPressed();
                        break;
                    case "yes":
                    case "no":
                        var answered = alert;
                        alert = null;
                        answered.SetResult(words[0] == "yes");
                        break;
                    case "quit":
                        app.SavePropertiesAsync().Wait();
                        break;
                    case "":
                        break;
                    default:
                        Output(Help);
                        break;
                }
            }
            catch (Exception ex)
            {
                Output($"cannot do: {line} ({ex.Message})");
            }
            return true;
        }

        public void OpenUriAction(Uri uri)
        {
            // Prints the address instead of opening it in a browser.
            Output("Opening " + uri);
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // Properties live in a JSON file, and Newtonsoft gives integers back as long and
            // nested values as JObject, so their types after a restart can differ from those
            // saved.
            var properties = File.Exists(propertiesFile) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(propertiesFile)) : new Dictionary<string, object>();
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(propertiesFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }

        public IResourceDictionary GetSystemResources()
        {
            // An empty dictionary, where a platform supplies the Device.Styles entries.
            return new ResourceDictionary();
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public void BeginInvokeOnMainThread(Action action)
        {
            mainQueue.Add(action);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        /// <summary>
        /// Matches none of Device's platform names such as Device.Android, so OnPlatform values
        /// fall to their defaults.
        /// </summary>
        public string RuntimePlatform => "Phone";

        /// <summary>
        /// Always Light, whatever the system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Every named size is 14, where platforms give each NamedSize its own size.
            return 14;
        }

        public Color GetNamedColor(string name)
        {
            // Every named color is Color.Default.
            return Color.Default;
        }

        // No timers, downloads, measuring, animations, isolated storage, hashing or quitting are
        // asked of the phone.
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }
}
