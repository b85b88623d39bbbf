// Stand-in for the Windows Phone 8 SDK (Microsoft.Phone and the XNA media library): only what LoveWallpapers calls.
// The phone's shell, browser, mail and picture library are this console phone's output and a folder of its own.
using System.Collections;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public object Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        // The phone navigates the frame that the app creates.
        public PhoneApplicationFrame() { Handset.Current.Frame = this; }

        public object Content { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // "/Page.xaml?k=v": the page is the x:Class of that XAML resource of the app.
        public bool Navigate(Uri source)
        {
            var parts = source.OriginalString.Split('?', 2);
            var app = Application.Current.GetType().Assembly;
            using var xaml = app.GetManifestResourceStream(parts[0].TrimStart('/'));
            if (xaml == null)
            {
                Handset.Print("navigation failed: " + source);
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(Xaml.ClassOf(xaml)));
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            foreach (var pair in parts.Length > 1 ? parts[1].Split('&') : [])
            {
                var keyValue = pair.Split('=', 2);
                page.NavigationContext.QueryString[Uri.UnescapeDataString(keyValue[0])] = Uri.UnescapeDataString(keyValue.Length > 1 ? keyValue[1] : "");
            }
            // Here the page is shown, and OnNavigatedTo and Loaded are raised, before Navigate
            // returns. In Silverlight, Navigate returns at once and the page arrives later.
            if (Content is PhoneApplicationPage previous) backStack.Push(previous);
            Show(page);
            return true;
        }

        // Shows the previous page again; false on the first page.
        internal bool GoBack()
        {
            if (backStack.Count == 0) return false;
            Show(backStack.Pop());
            return true;
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            page.OnLoaded();
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub, unlike on the phone, which
        /// raises them when the app is left and resumed. A task such as WebBrowserTask does not
        /// leave the app here either.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public IList Buttons { get; } = new List<ApplicationBarMenuItem>();
        public IList MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() => Handset.Print("browser: " + Uri);
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show() => Handset.Print($"mail to {To}: {Subject}\n{Body}");
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        // Writes the picture into the phone's pictures folder.
        public void SavePicture(string name, Stream source)
        {
            // Unlike the XNA MediaLibrary, whose SavePicture returns the saved Picture, this stub
            // returns nothing, adds .jpg to the name and replaces any file that already has that
            // name.
            var path = Path.Combine(Directory.CreateDirectory(Handset.Current.Pictures).FullName, name + ".jpg");
            using (var file = File.Create(path)) source.CopyTo(file);
            Handset.Print("saved picture: " + path);
        }
    }
}
