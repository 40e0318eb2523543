// Stands in for the phone: the runtime that starts the app, runs its one UI thread, navigates,
// shows the screen as lines and passes a person's input to the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneStandIn
{
    public static class PhoneRuntime
    {
        private static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly List<Popup> popups = new List<Popup>();
        private static Assembly app;
        private static Application application;
        private static PhoneApplicationFrame frame;
        internal static UiContext Ui = new UiContext();

        // The phone's user: answers message boxes and the photo chooser and camera, and reads what the phone says.
        public static Func<string, string, MessageBoxButton, MessageBoxResult> MessageBoxAnswer = (caption, text, button) => MessageBoxResult.OK;
        public static Func<string, string> PhotoAnswer = prompt => "";
        public static Action<string> Output = Console.WriteLine;

        public static string DataFolder { get; private set; }
        public static bool Closed { get; private set; }
        internal static string StoreFolder { get { return Path.Combine(DataFolder, "IsolatedStore"); } }
        internal static string PicturesFolder { get { return Path.Combine(DataFolder, "Pictures"); } }

        public static void UseData(string folder)
        {
            DataFolder = Path.GetFullPath(folder);
            System.IO.IsolatedStorage.IsolatedStorageSettings.Forget();
        }

        // Launches the app: its Application, Launching, then the manifest's DefaultTask page; a shared
        // picture goes into the Pictures Library and its token to the page as FileId.
        public static void Start(Assembly appAssembly, string dataFolder, string sharedFile = null)
        {
            UseData(dataFolder);
            app = appAssembly;
            Ui = new UiContext();
            popups.Clear();
            Closed = false;
            TouchPanel.EnabledGestures = GestureType.None;
            XElement manifest;
            using (Stream stream = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                manifest = XDocument.Load(stream).Root;
            string query = "";
            if (sharedFile != null && manifest.Descendants().Any(e => e.Name.LocalName == "Extension" && (string)e.Attribute("ExtensionName") == "Photos_Extra_Share"))
            {
                Directory.CreateDirectory(PicturesFolder);
                File.Copy(sharedFile, Path.Combine(PicturesFolder, Path.GetFileName(sharedFile)), true);
                query = "?FileId=" + Uri.EscapeDataString(Path.GetFileName(sharedFile));
            }
            string page = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            Run(() =>
            {
                string appClass = (string)XamlLoader.Read(app, "App.xaml").Attribute(x + "Class");
                application = (Application)Activator.CreateInstance(app.GetType(appClass, true));
                frame = PhoneApplicationFrame.Created;
                foreach (PhoneApplicationService service in application.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                    service.RaiseLaunching();
                frame.Request(new Uri("/" + page + query, UriKind.Relative));
            });
        }

        internal static PhoneApplicationPage CreatePage(Uri source, PhoneApplicationFrame owner)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            string pageClass = (string)XamlLoader.Read(app, parts[0]).Attribute(x + "Class");
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(pageClass, true));
            var query = new Dictionary<string, string>();
            if (parts.Length > 1)
                foreach (string pair in parts[1].Split('&'))
                    query[Uri.UnescapeDataString(pair.Split('=')[0])] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1));
            page.Source = source;
            page.NavigationService = new NavigationService(owner);
            page.NavigationContext = new NavigationContext(query);
            return page;
        }

        internal static void ShowPopup(Popup popup, bool open)
        {
            if (open)
                popups.Add(popup);
            else
                popups.Remove(popup);
        }

        internal static MessageBoxResult AskMessage(string caption, string text, MessageBoxButton button)
        {
            MessageBoxResult answer = MessageBoxAnswer(caption, text, button);
            return button == MessageBoxButton.OK ? MessageBoxResult.OK : answer;
        }

        internal static string AskPhoto(string prompt) { return PhotoAnswer(prompt); }
        internal static void Say(string line) { Output(line); }

        private static PhoneApplicationPage Page { get { return frame.Content as PhoneApplicationPage; } }

        // Runs input on the UI thread, then the queued work until the phone is idle.
        private static void Run(Action input)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Ui);
            try
            {
                Ui.Invoke(input);
                // Input waits here until every posted callback and background operation is done,
                // while a phone keeps taking the user's taps during such work.
                Ui.RunUntilIdle();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        internal static void Crash(Exception error)
        {
            if (application == null || !application.RaiseUnhandledException(error))
            {
                Closed = true;
                throw new InvalidOperationException("the app ended on an unhandled exception", error);
            }
        }

        public static void Tap(string what)
        {
            object element = Find(what).Element;
            Run(() =>
            {
                if (element is Control control && !control.IsEnabled)
                    return;
                if (element is Button button)
                    button.RaiseClick();
                else if (element is CheckBox box)
                    box.IsChecked = box.IsChecked != true;
                else if (GestureService.Find((UIElement)element) is GestureListener listener)
                {
                    Size size = ((UIElement)element).RenderSize;
                    listener.RaiseTap(element, new GestureEventArgs(new Point(size.Width / 2, size.Height / 2)));
                }
                else
                    ((UIElement)element).RaiseMouseLeftButtonUp();
            });
        }

        /// <summary>
        /// The whole text is set at once, with no key events and no TextChanged, unlike typing on
        /// the phone's keyboard.
        /// </summary>
        public static void Type(string name, string text)
        {
            object element = Entries(true).Select(e => e.Element).FirstOrDefault(e => (e is TextBox || e is PasswordBox) && ((Control)e).Name == name);
            if (element == null)
                throw new ArgumentException("no text box " + name);
            Run(() =>
            {
                if (!((Control)element).IsEnabled)
                    return;
                if (element is TextBox box)
                    box.Text = text;
                else
                    ((PasswordBox)element).Password = text;
            });
        }

        public static void Bar(string text)
        {
            IApplicationBar bar = Page.ApplicationBar;
            var shown = new List<object>();
            if (bar != null && bar.IsVisible)
            {
                shown.AddRange(bar.Buttons.Cast<object>());
                if (bar.IsMenuEnabled)
                    shown.AddRange(bar.MenuItems.Cast<object>());
            }
            var item = shown.OfType<ApplicationBarMenuItem>().FirstOrDefault(i => i.Text == text);
            if (item == null)
                throw new ArgumentException("no bar item " + text);
            Run(() => item.RaiseClick());
        }

        // The Back key: the page's BackKeyPress first; unless it cancelled or navigated, the frame
        // goes back, or the app closes and its settings are saved.
        public static void Back()
        {
            Run(() =>
            {
                var args = new CancelEventArgs();
                Page.RaiseBackKeyPress(args);
                if (args.Cancel || frame.HasRequest)
                    return;
                if (frame.CanGoBack)
                    frame.Request(null);
                else
                {
                    foreach (PhoneApplicationService service in application.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                        service.RaiseClosing();
                    System.IO.IsolatedStorage.IsolatedStorageSettings.SaveOnClose();
                    Closed = true;
                }
            });
        }

        /// <summary>
        /// Only LandscapeLeft and PortraitUp are reached here, while a phone can also turn to
        /// LandscapeRight.
        /// </summary>
        public static void Rotate(bool landscape)
        {
            PhoneApplicationPage page = Page;
            if (landscape && page.SupportedOrientations == SupportedPageOrientation.Portrait)
                return;
            Run(() => page.Turn(landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp));
        }

        public static void DoubleTap()
        {
            UIElement image = GestureImage();
            Run(() => GestureService.Find(image).RaiseDoubleTap(image, new GestureEventArgs(new Point())));
        }

        public static void Flick(double horizontalVelocity, double verticalVelocity)
        {
            UIElement image = GestureImage();
            Run(() => GestureService.Find(image).RaiseFlick(image, new FlickGestureEventArgs(horizontalVelocity, verticalVelocity)));
        }

        /// <summary>
        /// Only DragDelta is raised, while the toolkit raises DragStarted before the changes and
        /// DragCompleted after them.
        /// </summary>
        public static void Drag(double horizontalChange, double verticalChange)
        {
            UIElement image = GestureImage();
            Run(() => GestureService.Find(image).RaiseDragDelta(image, new DragDeltaGestureEventArgs(horizontalChange, verticalChange)));
        }

        private static UIElement GestureImage()
        {
            var image = Entries(false).Select(e => e.Element).OfType<Image>().FirstOrDefault(i => GestureService.Find(i) != null);
            if (image == null)
                throw new ArgumentException("no picture takes gestures here");
            return image;
        }

        // The screen: the page, its application bar and an open popup, one line an element.
        public static string Screen()
        {
            if (Closed)
                return "closed";
            List<Entry> page = Entries(false);
            var lines = new List<string> { "== " + frame.CurrentSource.OriginalString.Split('?')[0] + " ==" };
            lines.AddRange(page.Select(e => e.Line));
            IApplicationBar bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                if (bar.Buttons.Count > 0)
                    lines.Add("appbar: " + string.Join(" | ", bar.Buttons.OfType<ApplicationBarMenuItem>().Select(b => b.Text)));
                if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                    lines.Add("menu: " + string.Join(" | ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(b => b.Text)));
            }
            if (popups.Count > 0)
            {
                lines.Add("popup:");
                lines.AddRange(Entries(true).Skip(page.Count).Select(e => "  " + e.Line));
            }
            return string.Join(Environment.NewLine, lines);
        }

        private sealed class Entry
        {
            public object Element;
            public string Line;
            public string[] Keys;
        }

        private static Entry Find(string what)
        {
            Entry found = Entries(true).FirstOrDefault(e => e.Keys.Contains(what));
            if (found == null)
                throw new ArgumentException("nothing to tap: " + what);
            return found;
        }

        private static List<Entry> Entries(bool withPopups)
        {
            var entries = new List<Entry>();
            int images = 0;
            Walk(Page, entries, ref images);
            if (withPopups)
                foreach (Popup popup in popups.ToList())
                    Walk(popup, entries, ref images);
            return entries;
        }

        private static void Walk(object node, List<Entry> entries, ref int images)
        {
            if (node is UIElement element && element.Visibility != Visibility.Visible)
                return;
            string name = (node as FrameworkElement)?.Name;
            Action<string, string> add = (line, key) => entries.Add(new Entry { Element = node, Line = line, Keys = new[] { name, key } });
            switch (node)
            {
                case TextBlock text:
                    if (text.Text != "")
                        add("text \"" + text.Text + "\"", text.Text);
                    return;
                case TextBox box:
                    add("textbox " + name + " \"" + box.Text + "\"", null);
                    return;
                case PasswordBox password:
                    add("password " + name + " \"" + new string('*', password.Password.Length) + "\"", null);
                    return;
                case CheckBox check:
                    add("checkbox \"" + check.Content + "\" [" + (check.IsChecked == true ? "x" : " ") + "]", check.Content as string);
                    return;
                case Button button:
                    add("button \"" + button.Content + "\"" + (button.IsEnabled ? "" : " disabled"), button.Content as string);
                    return;
                case ListBoxItem item:
                    string texts = string.Join(" ", Texts(item));
                    add("item \"" + texts + "\"", texts);
                    return;
                case Image image:
                    images++;
                    add("image #" + images + Describe(image), "#" + images);
                    return;
                case ProgressBar _:
                    add("progress", null);
                    return;
            }
            foreach (object child in Children(node))
                Walk(child, entries, ref images);
        }

        private static IEnumerable<object> Children(object node)
        {
            switch (node)
            {
                case Panel panel: return panel.Children;
                case ItemsControl items: return items.Items;
                case ContentControl content: return new[] { content.Content };
                case UserControl user: return new object[] { user.Content };
                case Popup popup: return new object[] { popup.Child };
                default: return new object[0];
            }
        }

        private static IEnumerable<string> Texts(object node)
        {
            if (node is TextBlock text)
                return new[] { text.Text };
            return Children(node).SelectMany(Texts);
        }

        // A picture's pixel size, and its zoom and pan while transformed.
        private static string Describe(Image image)
        {
            string line = image.Source is BitmapSource bitmap ? " " + bitmap.PixelWidth + "x" + bitmap.PixelHeight : "";
            if (image.RenderTransform is TransformGroup group && group.Children.Count > 1
                && group.Children[0] is ScaleTransform scale && group.Children[1] is TranslateTransform move)
            {
                if (scale.ScaleX != 1)
                    line += " zoomed " + scale.ScaleX + "x at " + image.RenderTransformOrigin.X + "," + image.RenderTransformOrigin.Y;
                if (move.X != 0 || move.Y != 0)
                    line += " moved " + move.X + "," + move.Y;
            }
            return line;
        }
    }

    // The UI thread's queue; BackgroundWorker and Dispatcher post onto it.
    internal sealed class UiContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        private int outstanding;

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue(() => d(state));
            signal.Release();
        }

        public override void OperationStarted() { Interlocked.Increment(ref outstanding); }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref outstanding);
            signal.Release();
        }

        public override SynchronizationContext CreateCopy() { return this; }

        internal void Invoke(Action work)
        {
            try
            {
                work();
            }
            catch (Exception error)
            {
                PhoneRuntime.Crash(error is TargetInvocationException && error.InnerException != null ? error.InnerException : error);
            }
        }

        // Idle: no asynchronous operation outstanding, then nothing queued.
        internal void RunUntilIdle()
        {
            while (true)
            {
                if (Volatile.Read(ref outstanding) == 0 && queue.IsEmpty)
                    return;
                Action work;
                if (queue.TryDequeue(out work))
                    Invoke(work);
                else
                    signal.Wait(50);
            }
        }
    }
}
