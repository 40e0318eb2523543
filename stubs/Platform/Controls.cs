// Stands in for the phone: Silverlight's controls as plain property holders with their events.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control() { IsEnabled = true; }
        public bool IsEnabled { get; set; }
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public double FontSize { get; set; }
        /// <summary>
        /// Focus moves no focus in this stub and only reports IsEnabled, while Silverlight's Focus
        /// tries to give the control keyboard focus.
        /// </summary>
        public bool Focus() { return IsEnabled; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        private bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            // Setting null raises no event in this stub, while Silverlight's CheckBox raises
            // Indeterminate for it.
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (value == true)
                    Checked?.Invoke(this, new RoutedEventArgs());
                else if (value == false)
                    Unchecked?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Text = ""; }
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
    }

    public class TextBox : Control
    {
        public TextBox() { Text = ""; }
        public string Text { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
    }

    public class PasswordBox : Control
    {
        public PasswordBox() { Password = ""; }
        public string Password { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new List<UIElement>(); }
        /// <summary>
        /// This is a plain list, so adding a child sets no Parent, unlike Silverlight's
        /// UIElementCollection, which places the child in the visual tree.
        /// </summary>
        public List<UIElement> Children { get; private set; }
        public Brush Background { get; set; }
    }

    public class Grid : Panel
    {
        public Grid() { RowDefinitions = new List<RowDefinition>(); }
        public List<RowDefinition> RowDefinitions { get; private set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public enum Orientation { Vertical, Horizontal }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class ScrollViewer : ContentControl
    {
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public double HorizontalOffset { get; private set; }

        // The content's width: the widths and margins of a panel's children side by side.
        public double ExtentWidth
        {
            get
            {
                double width = 0;
                if (Content is Panel panel)
                    foreach (UIElement child in panel.Children)
                        width += child.RenderSize.Width + (child is FrameworkElement f ? f.Margin.Left + f.Margin.Right : 0);
                return width;
            }
        }

        /// <summary>
        /// The offset is clamped to ExtentWidth alone, while Silverlight clamps to ScrollableWidth,
        /// which is the extent less the viewport width. For example, with an extent of 900, a call
        /// with 1000 gives 900 here.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = Math.Max(0, Math.Min(offset, ExtentWidth));
        }
    }

    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new List<object>(); }
        public List<object> Items { get; private set; }
    }

    public class ListBox : ItemsControl
    {
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        private bool isOpen;
        public UIElement Child { get; set; }
        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                PhoneStandIn.PhoneRuntime.ShowPopup(this, value);
                if (value)
                {
                    if (Child is FrameworkElement child)
                    {
                        child.Parent = this;
                        child.RaiseLoaded();
                    }
                }
                else
                    Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
