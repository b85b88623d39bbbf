// Stand-in for Silverlight's XAML loader: builds a XAML resource onto its component. Elements, attributes, events,
// property elements, x:Name, x:Key, {StaticResource} and {Binding}; what has no member here (layout, styles, the
// phone's theme) is skipped.
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    static class Xaml
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        // "/Assembly;component/Page.xaml"
        public static void Load(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            Fill(component, XElement.Load(assembly.GetManifestResourceStream(parts[1])), component, null);
        }

        public static string ClassOf(Stream xaml) => (string)XElement.Load(xaml).Attribute(X + "Class");

        // An item's element made from its template, bound to the item.
        public static UIElement Create(DataTemplate template, object item)
        {
            var view = (FrameworkElement)Create(template.Content, template.Owner, item);
            view.DataContext = item;
            return view;
        }

        static object Create(XElement element, object owner, object data)
        {
            var ns = element.Name.NamespaceName;
            var names = ns == Presentation ? ["System.Windows", "System.Windows.Controls"]
                : ns.StartsWith("clr-namespace:") ? [ns[14..].Split(';')[0]] : new string[0];
            var type = names.SelectMany(n => new[] { typeof(Xaml).Assembly, owner.GetType().Assembly }.Select(a => a.GetType(n + "." + element.Name.LocalName)))
                .FirstOrDefault(t => t != null);
            if (type == null) return null;
            var value = Activator.CreateInstance(type);
            if (value is DataTemplate template)
            {
                template.Content = element.Elements().First();
                template.Owner = owner;
            }
            else Fill(value, element, owner, data);
            return value;
        }

        static void Fill(object target, XElement element, object owner, object data)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name.LocalName;
                // Names register on the owner even inside an item template, so the last item built
                // holds the name. In Silverlight a template has a namescope of its own, and the
                // page cannot find those names.
                if (attribute.Name == X + "Name") ((FrameworkElement)owner).Names[attribute.Value] = target;
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.')) continue;
                var evt = type.GetEvent(name);
                var property = type.GetProperty(name);
                if (evt != null) evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, owner, attribute.Value));
                else if (property?.CanWrite == true)
                    property.SetValue(target, Convert(attribute.Value.StartsWith('{') ? Markup(attribute.Value, data) : attribute.Value, property.PropertyType));
            }
            foreach (var child in element.Elements())
            {
                // Owner.Property elements, else the content: a panel's children, an app bar's buttons, a Content.
                var dot = child.Name.LocalName.IndexOf('.');
                var property = type.GetProperty(dot >= 0 ? child.Name.LocalName[(dot + 1)..]
                    : target is Panel ? "Children" : target is ApplicationBar ? "Buttons" : "Content");
                if (property == null) continue;
                foreach (var item in dot >= 0 ? child.Elements() : [child])
                {
                    var value = Create(item, owner, data);
                    if (value == null) continue;
                    var current = property.GetValue(target);
                    if (current is IDictionary dictionary) dictionary[(string)item.Attribute(X + "Key")] = value;
                    else if (current is IList list) list.Add(value);
                    else property.SetValue(target, value);
                }
            }
        }

        // {StaticResource Key}, {Binding Path=A.B, Source={StaticResource Key}}, {Binding A}: against the item, if any.
        static object Markup(string text, object data)
        {
            var words = text[1..^1].Split(' ', 2);
            if (words[0] == "StaticResource") return Application.Current.Resources[words[1]];
            // A {Binding} is read only once, from the item a template is built for or from its
            // Source resource; outside a template it gives null. Silverlight instead keeps a
            // binding live on the element's DataContext and follows property change notices.
            var source = data;
            var path = "";
            foreach (var part in words.Length > 1 ? words[1].Split(',') : [])
            {
                var pair = part.Trim().Split('=', 2);
                if (pair[0] == "Source") source = Markup(pair[1], data);
                else path = pair[^1];
            }
            foreach (var name in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
                source = source?.GetType().GetProperty(name)?.GetValue(source);
            return source;
        }

        static object Convert(object value, Type type) =>
            value is not string text || type.IsInstanceOfType(value) ? value
            : type.IsEnum ? Enum.Parse(type, text)
            : type == typeof(Uri) ? new Uri(text, UriKind.RelativeOrAbsolute)
            : type == typeof(ImageSource) ? new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute))
            : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
