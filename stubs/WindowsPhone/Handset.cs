// Stand-in for the phone that runs LoveWallpapers: a console phone. It loads the app, runs its one UI thread, prints
// the screen after each step and takes one line of input a step: tap <text>, select <n>, back. The end of input
// closes the app. Start: dotnet WindowsPhone.dll <path of LoveWallpapers.dll> [pictures folder].
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public class Handset : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new();
        readonly StringBuilder output = new();
        int operations;

        public Handset(string pictures)
        {
            Pictures = pictures;
            Current = this;
        }

        public static new Handset Current { get; private set; }
        public string Pictures { get; }
        public bool Closed { get; private set; }
        internal PhoneApplicationFrame Frame { get; set; }

        public static int Main(string[] args)
        {
            var phone = new Handset(args.Length > 1 ? args[1] : "Pictures");
            try
            {
                Console.Write(phone.Start(Assembly.LoadFrom(args[0])));
                while (!phone.Closed) Console.Write(phone.Do(Console.ReadLine()));
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return 1;
            }
        }

        public static void Print(string text) => Current.output.AppendLine(text);

        // As the phone starts an app: its Application, Launching, then the manifest's default page.
        public string Start(Assembly app) => Run(() =>
        {
            Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            PhoneApplicationService.Current.OnLaunching();
            var page = XElement.Load(app.GetManifestResourceStream("WMAppManifest.xml")).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Frame.Navigate(new Uri("/" + page, UriKind.Relative));
        });

        // One line of input; null, the end of input, closes the app.
        public string Do(string line) => Run(() =>
        {
            var words = (line ?? "close").Split(' ', 2);
            var page = (PhoneApplicationPage)Frame.Content;
            switch (words[0])
            {
                case "tap": Tap(page, words[^1]); break;
                case "select": Select(page, words[^1]); break;
                case "back": if (!Frame.GoBack()) Close(); break;
                case "close": Close(); break;
                default: Print("input: tap <text> | select <n> | back"); break;
            }
        });

        void Close()
        {
            PhoneApplicationService.Current.OnClosing();
            Closed = true;
            Print("== closed");
        }

        static void Tap(PhoneApplicationPage page, string text)
        {
            var button = Visible(page).OfType<Button>().FirstOrDefault(b => $"{b.Content}" == text);
            var item = page.ApplicationBar is { IsVisible: true } bar
                ? bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>() : []).FirstOrDefault(i => i.Text == text)
                : null;
            if (button != null) button.OnClick();
            else if (item != null) item.OnClick();
            else Print("nothing to tap: " + text);
        }

        static void Select(PhoneApplicationPage page, string text)
        {
            var list = Visible(page).OfType<ListBox>().FirstOrDefault();
            if (list != null && int.TryParse(text, out var index) && index >= 0 && index < list.Items.Count) list.SelectedIndex = index;
            else Print("nothing to select: " + text);
        }

        // A step runs on the UI thread until the phone is idle; then the screen is shown.
        string Run(Action step)
        {
            var previous = SynchronizationContext.Current;
            SetSynchronizationContext(this);
            try
            {
                Post(_ => step(), null);
                Pump();
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
            if (!Closed) output.Append(Screen());
            var text = output.ToString();
            output.Clear();
            return text;
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which hands the callback to the thread pool,
        /// Post only queues it. It runs later, in order, inside Pump on the thread that called Run,
        /// and the pulse wakes a Pump that is waiting on an open operation.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// The base class does nothing here. The count kept under the queue lock is what makes Pump
        /// wait until a WebClient download has posted its completion.
        /// </summary>
        public override void OperationStarted()
        {
            lock (queue) operations++;
        }

        public override void OperationCompleted()
        {
            lock (queue)
            {
                operations--;
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// The base class returns a new plain context that posts to the thread pool. Returning this
        /// sends work posted through a copy into the same queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        // Idle: nothing queued and no async operation open (WebClient posts its completion before it completes).
        void Pump()
        {
            while (true)
            {
                (SendOrPostCallback Callback, object State) work;
                lock (queue)
                {
                    while (queue.Count == 0 && operations > 0) Monitor.Wait(queue);
                    if (queue.Count == 0) return;
                    work = queue.Dequeue();
                }
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception e)
                {
                    var args = new ApplicationUnhandledExceptionEventArgs(e, false);
                    Application.Current?.OnUnhandledException(args);
                    if (!args.Handled) throw;
                }
            }
        }

        static IEnumerable<object> Children(object element) => element switch
        {
            PhoneApplicationFrame frame => [frame.Content],
            PhoneApplicationPage page => [page.Content],
            Panel panel => panel.Children,
            _ => []
        };

        static IEnumerable<object> Visible(object element) =>
            element is UIElement { Visibility: Visibility.Collapsed } ? [] : Children(element).SelectMany(Visible).Prepend(element);

        string Screen()
        {
            var screen = new StringBuilder();
            foreach (var element in Visible(Application.Current.RootVisual))
            {
                if (element is PhoneApplicationPage page) screen.AppendLine("== " + page.GetType().Name);
                else if (element is ListBox list) for (var i = 0; i < list.Items.Count; i++) screen.AppendLine($"{i}: {Describe(list.Items[i].View)}");
                else if (Describe(element) is string line) screen.AppendLine(line);
            }
            if (Frame.Content is PhoneApplicationPage { ApplicationBar: { IsVisible: true } bar })
            {
                screen.AppendLine("appbar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => $"[{b.Text}]")));
                if (bar.IsMenuEnabled) screen.AppendLine("menu: " + string.Join(" ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text)));
            }
            return screen.ToString();
        }

        static string Describe(object element) => element switch
        {
            TextBlock text => text.Text,
            ProgressBar => "(progress)",
            Button button => $"[{button.Content}]",
            Image image => $"image {(image.Source as BitmapImage)?.UriSource} ({image.State})",
            _ => null
        };
    }
}
