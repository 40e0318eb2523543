// Stands in for the phone: its application service, application bar, tasks and XNA's media and touch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PhoneStandIn;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated have no raiser in this stub, so they never fire, unlike the
        /// phone, which raises them when the app resumes and when the user leaves it.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = IsMenuEnabled = true;
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public string OriginalFileName { get; internal set; }
        public Stream ChosenPhoto { get; internal set; }
    }

    // The phone's user answers with a file path; empty cancels. Completed runs after Show returns.
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        internal void Complete(TTaskEventArgs result)
        {
            PhoneRuntime.Ui.Post(_ => Completed?.Invoke(this, result), null);
        }

        internal static PhotoResult AskPhoto(string prompt)
        {
            string path = PhoneRuntime.AskPhoto(prompt);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new PhotoResult { TaskResult = TaskResult.Cancel };
            return new PhotoResult
            {
                TaskResult = TaskResult.OK,
                OriginalFileName = Path.GetFullPath(path).Replace('/', '\\'),
                ChosenPhoto = new MemoryStream(File.ReadAllBytes(path))
            };
        }
    }

    public class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public void Show() { Complete(AskPhoto("choose photo")); }
    }

    public class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        public void Show() { Complete(AskPhoto("camera")); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public void Show()
        {
            PhoneRuntime.Say("email to " + To + ": " + Subject);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    // The Pictures Library, kept under DATA/Pictures.
    public sealed class MediaLibrary : IDisposable
    {
        public Picture SavePicture(string name, byte[] imageBuffer)
        {
            Directory.CreateDirectory(PhoneRuntime.PicturesFolder);
            File.WriteAllBytes(Path.Combine(PhoneRuntime.PicturesFolder, name), imageBuffer);
            return new Picture(name);
        }

        // The token is the name the share action handed over.
        public Picture GetPictureFromToken(string token)
        {
            if (!File.Exists(Path.Combine(PhoneRuntime.PicturesFolder, token)))
                throw new InvalidOperationException("no picture for token " + token);
            return new Picture(token);
        }

        public void Dispose()
        {
        }
    }

    public sealed class Picture
    {
        internal Picture(string name) { Name = name; }
        internal readonly string Name;

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(Path.Combine(PhoneRuntime.PicturesFolder, Name)));
        }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    /// <summary>
    /// GestureType holds only these five values, with XNA's numbers for them; XNA's enum also has
    /// Hold, HorizontalDrag, VerticalDrag, DragComplete, Pinch and PinchComplete.
    /// </summary>
    [Flags]
    public enum GestureType { None = 0, Tap = 1, DoubleTap = 2, FreeDrag = 32, Flick = 128 }

    public static class TouchPanel
    {
        public static GestureType EnabledGestures { get; set; }
    }
}
