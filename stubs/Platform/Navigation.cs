// Stands in for the phone: its frame, pages, navigation and the toolkit's panel and gestures.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Exception error) { Exception = error; }
        public Exception Exception { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack { get { return frame.CanGoBack; } }

        public bool Navigate(Uri source)
        {
            frame.Request(source);
            return true;
        }

        public void GoBack()
        {
            if (!frame.CanGoBack)
                throw new InvalidOperationException("no page to go back to");
            frame.Request(null);
        }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Created;
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private Uri pending;
        private bool requested;

        public PhoneApplicationFrame()
        {
            Width = 480;
            Height = 800;
            Created = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal bool CanGoBack { get { return backStack.Count > 0; } }
        internal bool HasRequest { get { return requested; } }
        internal Uri CurrentSource { get; private set; }

        // A request is carried out once the running handler returns; a later one replaces it.
        internal void Request(Uri source)
        {
            pending = source;
            if (!requested)
            {
                requested = true;
                PhoneRuntime.Ui.Post(_ => CarryOut(), null);
            }
        }

        /// <summary>
        /// Pages learn of navigation only through Unloaded and Loaded here: no Navigating event is
        /// raised and no OnNavigatedTo or OnNavigatedFrom is called, as the phone's frame does.
        /// </summary>
        private void CarryOut()
        {
            Uri source = pending;
            requested = false;
            pending = null;
            var old = Content as PhoneApplicationPage;
            PhoneApplicationPage page;
            if (source == null)
            {
                page = backStack.Pop();
                source = page.Source;
            }
            else
            {
                try
                {
                    page = PhoneRuntime.CreatePage(source, this);
                }
                catch (Exception error)
                {
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(error));
                    return;
                }
                if (old != null)
                    backStack.Push(old);
            }
            if (old != null)
                old.RaiseUnloaded();
            Content = page;
            CurrentSource = source;
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.RaiseLoaded();
        }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;

        public PhoneApplicationPage()
        {
            Orientation = PageOrientation.PortraitUp;
        }

        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
        }

        internal void Turn(PageOrientation orientation)
        {
            Orientation = orientation;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
        }
    }

    public enum PageOrientation
    {
        /// <summary>
        /// This enum has no None or PortraitDown, which the phone's PageOrientation has.
        /// </summary>
        Portrait = 1, Landscape = 2, PortraitUp = 5, LandscapeLeft = 18, LandscapeRight = 34
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class WrapPanel : Panel
    {
    }

    public static class GestureService
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, GestureListener> listeners
            = new System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, GestureListener>();

        public static GestureListener GetGestureListener(DependencyObject obj)
        {
            return listeners.GetValue(obj, _ => new GestureListener());
        }

        internal static GestureListener Find(DependencyObject obj)
        {
            GestureListener listener;
            return listeners.TryGetValue(obj, out listener) ? listener : null;
        }
    }

    /// <summary>
    /// Only Tap, DoubleTap, Flick and DragDelta exist here, while the toolkit's listener also has
    /// Hold, the pinch events, and DragStarted and DragCompleted.
    /// </summary>
    public class GestureListener
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<FlickGestureEventArgs> Flick;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;

        internal void RaiseTap(object element, GestureEventArgs e) { Tap?.Invoke(element, e); }
        internal void RaiseDoubleTap(object element, GestureEventArgs e) { DoubleTap?.Invoke(element, e); }
        internal void RaiseFlick(object element, FlickGestureEventArgs e) { Flick?.Invoke(element, e); }
        internal void RaiseDragDelta(object element, DragDeltaGestureEventArgs e) { DragDelta?.Invoke(element, e); }
    }

    public class GestureEventArgs : EventArgs
    {
        private readonly Point position;

        internal GestureEventArgs(Point position) { this.position = position; }

        // The position is kept relative to the element the gesture was made on.
        public Point GetPosition(UIElement relativeTo)
        {
            return position;
        }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        /// <summary>
        /// The position stays at 0,0, and there is no Angle or Direction, both of which the
        /// toolkit's flick arguments carry.
        /// </summary>
        internal FlickGestureEventArgs(double horizontal, double vertical) : base(new Point())
        {
            HorizontalVelocity = horizontal;
            VerticalVelocity = vertical;
        }
        public double HorizontalVelocity { get; private set; }
        public double VerticalVelocity { get; private set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        internal DragDeltaGestureEventArgs(double horizontal, double vertical) : base(new Point())
        {
            HorizontalChange = horizontal;
            VerticalChange = vertical;
        }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
    }
}
