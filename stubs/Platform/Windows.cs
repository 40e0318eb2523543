// Stands in for the phone: Silverlight's System.Windows core types, as the app uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PhoneStandIn;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            ApplicationLifetimeObjects = new List<object>();
            // The phone's dark theme.
            Resources = new ResourceDictionary();
            Resources["PhoneBackgroundColor"] = Colors.Black;
            Resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            Resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
            Resources["PhoneFontFamilyNormal"] = "Segoe WP";
            Resources["PhoneFontSizeNormal"] = 20.0;
            Resources["PhoneTextNormalStyle"] = new Style();
            Resources["PhoneTextTitle1Style"] = new Style();
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal bool RaiseUnhandledException(Exception error)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(error);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Style
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Dispatcher.Phone; } }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        /// <summary>
        /// A UIElement that is not a FrameworkElement always reports 0 by 0 here, while Silverlight
        /// reports the size from its last layout pass.
        /// </summary>
        public virtual Size RenderSize { get { return new Size(0, 0); } }
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal void RaiseMouseLeftButtonUp()
        {
            MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Width = Height = double.NaN;
            MaxWidth = MaxHeight = double.PositiveInfinity;
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public DependencyObject Parent { get; internal set; }
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        /// <summary>
        /// LayoutUpdated has no raiser in this stub, so it never fires, unlike Silverlight, which
        /// raises it after layout passes.
        /// </summary>
        public event EventHandler LayoutUpdated;

        // Nothing is laid out: an element is as large as its set or largest allowed size.
        public override Size RenderSize
        {
            get { return new Size(Fit(Width, MaxWidth), Fit(Height, MaxHeight)); }
        }

        private static double Fit(double size, double max)
        {
            return !double.IsNaN(size) ? size : double.IsInfinity(max) ? 0 : max;
        }

        public object FindName(string name)
        {
            object found = null;
            if (NameScope != null)
                NameScope.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void RaiseUnloaded()
        {
            Unloaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left, Top, Right, Bottom;
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X, Y;
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width, Height;
    }

    public struct GridLength
    {
        public GridLength(double value, bool star, bool auto) { Value = value; IsStar = star; IsAuto = auto; }
        public double Value;
        public bool IsStar, IsAuto;
    }

    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return PhoneRuntime.AskMessage(caption, messageBoxText, button);
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Phone = new Dispatcher();

        /// <summary>
        /// BeginInvoke returns nothing here, where Silverlight returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Delegate d, params object[] args)
        {
            PhoneRuntime.Ui.Post(_ => d.DynamicInvoke(args), null);
        }
    }
}
