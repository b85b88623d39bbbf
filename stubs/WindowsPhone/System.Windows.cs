// Stand-in for the Silverlight runtime of Windows Phone 8: only the types and members that LoveWallpapers calls.
// It renders nothing: Handset.cs prints what these objects hold.
using System.Collections;
using System.Net;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public Application() { Current = this; }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Load(component, resourceLocator);
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }

        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { OK = 1 }

    public class RoutedEventArgs : EventArgs { }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }

    public static class MessageBox
    {
        // The phone's user answers OK at once.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Handset.Print($"MessageBox {caption}: {messageBoxText}");
            return MessageBoxResult.OK;
        }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public object DataContext { get; set; }
        public event EventHandler<RoutedEventArgs> Loaded;

        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        public object FindName(string name) => Names.GetValueOrDefault(name);
    }

    public class DataTemplate
    {
        internal XElement Content;
        internal object Owner;
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Image : FrameworkElement
    {
        ImageSource source;
        internal string State;

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        // The bitmap is fetched over HTTP; its completion comes back on the UI thread.
        public ImageSource Source
        {
            get => source;
            set
            {
                source = value;
                if (value is not BitmapImage bitmap) return;
                State = "loading";
                var client = new WebClient();
                // The downloaded bytes are not decoded, so any successful response counts as
                // opened. Silverlight, by contrast, raises ImageFailed for data that is not an
                // image.
                client.DownloadDataCompleted += (sender, e) =>
                {
                    State = e.Error == null ? "opened" : "failed: " + e.Error.Message;
                    if (e.Error == null) ImageOpened?.Invoke(this, new RoutedEventArgs());
                    else ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs { ErrorException = e.Error });
                };
                client.DownloadDataAsync(bitmap.UriSource);
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBox : FrameworkElement
    {
        IEnumerable itemsSource;
        int selectedIndex = -1;
        internal readonly List<(object Item, UIElement View)> Items = new List<(object, UIElement)>();

        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                Items.Clear();
                // Each item's view is built from ItemTemplate at this point, so the template must
                // already be set (a null one throws for a non-empty source). Later changes to the
                // collection are not seen, unlike Silverlight, which follows a collection that
                // reports its changes.
                foreach (var item in value ?? Array.Empty<object>()) Items.Add((item, Xaml.Create(ItemTemplate, item)));
                SelectedIndex = -1;
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem => selectedIndex < 0 ? null : Items[selectedIndex].Item;
    }
}

namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource { get; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}
