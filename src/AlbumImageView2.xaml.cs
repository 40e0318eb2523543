using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using Microsoft.Phone;

namespace PicLocker
{
    public partial class AlbumImageView2 : PhoneApplicationPage
    {
        /// <summary>
        /// Root visual size, read once when the page loads; the completion handler swaps the two
        /// when the page is in landscape and uses them as the image's size limits.
        /// </summary>
        private double ImageWidth;
        private double ImageHeight;
        /// <summary>
        /// Mirrors ApplicationBar.IsVisible; the toggles read this flag rather than the bar, so
        /// each change to the bar also sets it.
        /// </summary>
        private bool menuBarVisible = false;

        /// <summary>
        /// Listener of the Image currently shown; it is replaced each time a decoded image is added
        /// and set to null when leaving the page.
        /// </summary>
        private GestureListener AlbumImageGestureListener;
        /// <summary>
        /// True while a tap has scaled the image to MaxZoomInScale; flicks are ignored and drags
        /// pan only while it is set, and each newly shown image resets it to false.
        /// </summary>
        private bool ZoomedInMode = false;

        /// <summary>
        /// Holds the most recently started worker; earlier ones still run to completion and are
        /// told apart by the file name they return.
        /// </summary>
        private BackgroundWorker ImageDecryptBackgroundWorker;
        /// <summary>
        /// Lets one decrypt worker run at a time, so two never write the same file.
        /// </summary>
        private static readonly object ImageDecryptLock = new object();
        /// <summary>
        /// Popup hosting an ExportDialog; the dialog closes this popup itself when its export
        /// worker completes.
        /// </summary>
        private Popup PopupExportDialog;

        /// <summary>
        /// Paints the root white when the phone's light theme is active, found by comparing the
        /// theme background colour to white.
        /// </summary>
        public AlbumImageView2()
        {
            InitializeComponent();

            var currentColorTheme = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            if(currentColorTheme == Colors.White)
            {
                LayoutRoot.Background = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Records the screen size and enables touch gestures before the first load; if anything
        /// throws, the page resets its state and goes back, or to the album view when there is no
        /// back entry.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageWidth = Application.Current.RootVisual.RenderSize.Width;
                ImageHeight = Application.Current.RootVisual.RenderSize.Height;
                TouchPanel.EnabledGestures = GestureType.DoubleTap | GestureType.Flick | GestureType.Tap | GestureType.FreeDrag;
                menuBarVisible = false;
                LoadAlbumImage();
            }
            catch (Exception error)
            {
                AppSettings.CurrentViewedImageIndex = -1;
                AlbumImageGestureListener = null;
                TouchPanel.EnabledGestures = GestureType.None;
                ContentGrid.Children.Clear();
                if(this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    this.NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Checks the shared album state, then decrypts and shows the image at
        /// CurrentViewedImageIndex. A missing album folder or null list locks the album and heads
        /// toward MyAlbums. A negative index or empty list returns to the album view. Otherwise a
        /// worker is started. Called on load, after a flick, after a delete and on orientation
        /// change.
        /// </summary>
        private void LoadAlbumImage()
        {
            try
            {
                if (AppSettings.PiclockerIsolatedStorageFile.DirectoryExists(AppSettings.CurrentlyUnlockedAlbumFolder) == true && AppSettings.CurrentlyUnlockedAlbumImageFileList != null)
                {
                    if (AppSettings.CurrentViewedImageIndex >= 0 && AppSettings.CurrentlyUnlockedAlbumImageFileList.Count > 0)
                    {
                        LayoutRoot.Visibility = System.Windows.Visibility.Visible;
                        try
                        {
                            // The wait dialog appears only when a decrypt is needed; with a cached
                            // copy it is skipped, though the worker still runs and finds the file
                            // present.
                            if (AppSettings.PiclockerIsolatedStorageFile.FileExists(@"\unlocked\resized\" + AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex]) == false)
                            {
                                ShowWaitDialog("Decrypting image...");
                            }
                            // A new worker per call: a flick while a decrypt is running starts a
                            // second worker, which waits on the static lock.
                            ImageDecryptBackgroundWorker = new BackgroundWorker();
                            ImageDecryptBackgroundWorker.DoWork += new DoWorkEventHandler(ImageDecryptBackgroundWorker_DoWork);
                            ImageDecryptBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImageDecryptBackgroundWorker_RunWorkerCompleted);
                            // The file name is passed as the argument, so the worker and its
                            // completion handler see the name that was current at this moment.
                            ImageDecryptBackgroundWorker.RunWorkerAsync(AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex]);
                        }
                        catch (Exception error)
                        { }
                    }
                    else
                    {
                        AppSettings.CurrentViewedImageIndex = -1;
                        AlbumImageGestureListener = null;
                        TouchPanel.EnabledGestures = GestureType.None;
                        ContentGrid.Children.Clear();
                        if (this.NavigationService.CanGoBack)
                        {
                            this.NavigationService.GoBack();
                        }
                        else
                        {
                            this.NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                        }
                    }
                }
                else
                {
                    AppSettings.CurrentViewedImageIndex = -1;
                    AlbumImageGestureListener = null;
                    TouchPanel.EnabledGestures = GestureType.None;
                    ContentGrid.Children.Clear();

                    // The album folder is gone or the list is null, so the album is locked before
                    // leaving toward MyAlbums rather than the album view.
                    AppSettings.LockAlbum();

                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                    else
                    {
                        this.NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }
            }
            catch (Exception error)
            {
                AppSettings.CurrentViewedImageIndex = -1;
                AlbumImageGestureListener = null;
                TouchPanel.EnabledGestures = GestureType.None;
                ContentGrid.Children.Clear();
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    this.NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Decrypts the file named when the worker started, and hands that name on as its result,
        /// so a flick before it finishes does not change which file is decrypted.
        /// </summary>
        private void ImageDecryptBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string fileName = (string)e.Argument;
            e.Result = fileName;
            IsolatedStorageFileStream filestream = null;
            // The lock covers the whole try, so the existence check and the write act as one step
            // against other workers; a second worker for the same name finds the file written and
            // skips decryption.
            lock (ImageDecryptLock)
            try
            {
                if (AppSettings.PiclockerIsolatedStorageFile.FileExists(@"\unlocked\resized\" + fileName) == false)
                {
                    Byte[] buffer = AppSettings.DecryptAlbumImage(@"\" + AppSettings.CurrentlyUnlockedAlbum.Id + @"\resized\" + fileName);
                    filestream = AppSettings.PiclockerIsolatedStorageFile.CreateFile(@"\unlocked\resized\" + fileName);
                    filestream.Write(buffer, 0, buffer.Length);
                    buffer = null;
                    filestream.Close();
                    filestream = null;
                }
            }
            catch (Exception error)
            {
                // Closes the stream if it was opened; the error is not passed on, and the
                // completion handler decides what to show from whether the file exists.
                if (filestream != null) filestream.Close();
            }
        }

        /// <summary>
        /// Runs on the UI thread. A worker for an image no longer shown is passed over. If
        /// decryption failed and no file exists, the Image is still added without a source.
        /// </summary>
        private void ImageDecryptBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsolatedStorageFileStream filestream = null;
            try
            {
                // Compares the returned name with the file now at the index; for example, after
                // two quick flicks from index 3 to 5, the worker for index 4 ends here and its
                // result is dropped.
                if ((string)e.Result != AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex]) return;
                Image AlbumImage = new Image();
                if (AppSettings.PiclockerIsolatedStorageFile.FileExists(@"\unlocked\resized\" + AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex]) == true)
                {
                    filestream = AppSettings.PiclockerIsolatedStorageFile.OpenFile(@"\unlocked\resized\" + AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex], FileMode.Open, FileAccess.Read);
                    WriteableBitmap jpeg = PictureDecoder.DecodeJpeg(filestream);
                    AlbumImage.Source = jpeg;
                    filestream.Close();
                    filestream = null;
                    jpeg = null;
                }
                // In landscape the stored width and height are swapped; the portrait branch pins
                // the width to the screen width, while the landscape branch pins the height.
                if ((Orientation == PageOrientation.Landscape) || (Orientation == PageOrientation.LandscapeLeft) || (Orientation == PageOrientation.LandscapeRight))
                {
                    AlbumImage.MaxWidth = ImageHeight;
                    AlbumImage.MinHeight = ImageWidth;
                    AlbumImage.MaxHeight = ImageWidth;
                }
                else
                {
                    AlbumImage.MaxWidth = ImageWidth;
                    AlbumImage.MinWidth = ImageWidth;
                    AlbumImage.MaxHeight = ImageHeight;
                }

                // Each newly added image starts unzoomed and centred, with a group of a scale
                // followed by a translate; Tap and DragDelta rely on the translate being child 1.
                ZoomedInMode = false;
                AlbumImage.RenderTransformOrigin = new Point(0.5, 0.5);
                TransformGroup transform = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                st.ScaleX = 1;
                st.ScaleY = 1;
                transform.Children.Add(st);
                transform.Children.Add(new TranslateTransform());
                AlbumImage.RenderTransform = transform;

                // The listener belongs to this new Image, so handlers from the previous Image are
                // not carried over; the Clear below removes the old Image from the grid.
                AlbumImageGestureListener = GestureService.GetGestureListener(AlbumImage);
                AlbumImageGestureListener.Flick += new EventHandler<FlickGestureEventArgs>(AlbumImageGestureListener_Flick);
                AlbumImageGestureListener.DoubleTap += new EventHandler<GestureEventArgs>(AlbumImageGestureListener_DoubleTap);
                AlbumImageGestureListener.Tap += new EventHandler<GestureEventArgs>(AlbumImageGestureListener_Tap);
                AlbumImageGestureListener.DragDelta += new EventHandler<DragDeltaGestureEventArgs>(AlbumImageGestureListener_DragDelta);
                ContentGrid.Children.Clear();
                ContentGrid.Children.Add(AlbumImage);

                // The wait dialog is dismissed on both paths, including when decoding throws.
                DismissWaitDialog();
            }
            catch (Exception error)
            {
                if (filestream != null) filestream.Close();
                DismissWaitDialog();
            }
        }

        /// <summary>
        /// Toggles zoom. Zooming in sets the transform origin to the tap point as a fraction of the
        /// rendered size, so that point stays fixed while scaling; for example, a tap at (120, 400)
        /// on a 480 by 800 image gives origin (0.25, 0.5). Zooming out restores a centred unit
        /// scale and discards any pan, since a new translate replaces the old one.
        /// </summary>
        private void AlbumImageGestureListener_Tap(object sender, GestureEventArgs e)
        {
            try
            {
                if (ZoomedInMode == false)
                {
                    Image AlbumImage = (Image)sender;
                    double posXOrig = e.GetPosition(AlbumImage).X / AlbumImage.RenderSize.Width;
                    double posYOrig = e.GetPosition(AlbumImage).Y / AlbumImage.RenderSize.Height;
                    AlbumImage.RenderTransformOrigin = new Point(posXOrig, posYOrig);
                    TransformGroup transform = new TransformGroup();
                    ScaleTransform st = new ScaleTransform();
                    st.ScaleX = AppSettings.MaxZoomInScale;
                    st.ScaleY = AppSettings.MaxZoomInScale;
                    transform.Children.Add(st);
                    transform.Children.Add(new TranslateTransform());
                    AlbumImage.RenderTransform = transform;
                    ZoomedInMode = true;
                }
                else
                {
                    Image AlbumImage = (Image)sender;
                    AlbumImage.RenderTransformOrigin = new Point(0.5, 0.5);
                    TransformGroup transform = new TransformGroup();
                    ScaleTransform st = new ScaleTransform();
                    st.ScaleX = 1;
                    st.ScaleY = 1;
                    transform.Children.Add(st);
                    transform.Children.Add(new TranslateTransform());
                    AlbumImage.RenderTransform = transform;
                    ZoomedInMode = false;
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Toggles the application bar and keeps menuBarVisible in step with it.
        /// </summary>
        private void AlbumImageGestureListener_DoubleTap(object sender, GestureEventArgs e)
        {
            try
            {
                if (this.menuBarVisible == true)
                {
                    ApplicationBar.IsVisible = false;
                    this.menuBarVisible = false;
                }
                else
                {
                    ApplicationBar.IsVisible = true;
                    this.menuBarVisible = true;
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Acts only when not zoomed. A horizontal speed beyond 400 moves one image: negative goes
        /// to the next image, positive to the previous one, and nothing happens at either end of
        /// the list. Failing that, a vertical speed beyond 200 toggles the bar. For example, a
        /// velocity of -650 at index 2 of 5 loads index 3, but at index 4 it does nothing.
        /// </summary>
        private void AlbumImageGestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            try
            {
                if (ZoomedInMode == false)
                {
                    if (e.HorizontalVelocity < -400.0)
                    {
                        if (AppSettings.CurrentViewedImageIndex < AppSettings.CurrentlyUnlockedAlbumImageFileList.Count-1)
                        {
                            AppSettings.CurrentViewedImageIndex++;
                            LoadAlbumImage();

                        }
                    }
                    else if (e.HorizontalVelocity > 400.0)
                    {
                        if (AppSettings.CurrentViewedImageIndex > 0)
                        {
                            AppSettings.CurrentViewedImageIndex--;
                            LoadAlbumImage();

                        }
                    }
                    else if ((e.VerticalVelocity < -200.0) || (e.VerticalVelocity > 200.0))
                    {
                        if (this.menuBarVisible == true)
                        {
                            ApplicationBar.IsVisible = false;
                            this.menuBarVisible = false;
                        }
                        else
                        {
                            ApplicationBar.IsVisible = true;
                            this.menuBarVisible = true;
                        }
                    }
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// While zoomed, adds each drag step to the translate kept as child 1 of the group set in
        /// Tap, so the pan accumulates until the next tap replaces the group.
        /// </summary>
        private void AlbumImageGestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            try
            {
                if (ZoomedInMode == true)
                {
                    Image AlbumImage = (Image)sender;
                    TransformGroup transform = (TransformGroup)AlbumImage.RenderTransform;
                    TranslateTransform translate = (TranslateTransform)transform.Children[1];
                    translate.X = translate.X + e.HorizontalChange;
                    translate.Y = translate.Y + e.VerticalChange;
                    transform.Children[1] = translate;
                    AlbumImage.RenderTransform = transform;
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Resets the shared viewing state before leaving, so the next visit starts with no current
        /// image and no gestures enabled.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ContentGrid.Children.Clear();
                AppSettings.CurrentViewedImageIndex = -1;
                AlbumImageGestureListener = null;
                TouchPanel.EnabledGestures = GestureType.None;
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    this.NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
                // This page navigates itself, so the phone's own back is cancelled.
                e.Cancel = true;
            }
            catch(Exception error)
            {}
        }

        /// <summary>
        /// Hides the bar and opens the export popup; the dialog, built with its single-image
        /// constructor, reads CurrentViewedImageIndex itself.
        /// </summary>
        private void exportImageAppBarButton_Click(object sender, EventArgs e)
        {
            try
            {
                ApplicationBar.IsVisible = false;
                menuBarVisible = false;
                ShowExportDialog();
            }
            catch(Exception error)
            { }
        }

        /// <summary>
        /// Deletes the shown image after an optional OK/Cancel prompt. When the prompt is turned
        /// off, result stays Cancel, so the second condition alone lets deletion go ahead.
        /// </summary>
        private void deleteImageAppBarButton_Click(object sender, EventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBoxResult.Cancel;
                if (AppSettings.showDeleteConfirmation == true)
                {
                    result = MessageBox.Show("Are you sure you want to delete this Image?", "Delete Image", MessageBoxButton.OKCancel);
                }
                if ((result == MessageBoxResult.OK) || (AppSettings.showDeleteConfirmation == false))
                {
                    if (AppSettings.CurrentViewedImageIndex > -1)
                    {
                        // The list entry has any unlocked\ text removed and is trimmed before it
                        // is handed to AppSettings for deletion.
                        String filename = AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex].Replace(@"unlocked\", "").Trim();
                        AppSettings.DeleteImageFromCurrentlyUnlockedAlbum(filename);
                        // After removal the index points at the image that followed; if the
                        // deleted image was last, the index moves back one. For example, deleting
                        // index 4 of 5 leaves 4 items, and the index becomes 3.
                        AppSettings.CurrentlyUnlockedAlbumImageFileList.RemoveAt(AppSettings.CurrentViewedImageIndex);

                        // The album is now empty, so the page leaves instead of loading another
                        // image.
                        if (AppSettings.CurrentlyUnlockedAlbumImageFileList.Count <= 0)
                        {
                            ContentGrid.Children.Clear();
                            AppSettings.CurrentViewedImageIndex = -1;
                            AlbumImageGestureListener = null;
                            TouchPanel.EnabledGestures = GestureType.None;
                            if (this.NavigationService.CanGoBack)
                            {
                                this.NavigationService.GoBack();
                            }
                            else
                            {
                                this.NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                            }
                            return;
                        }
                        else if (AppSettings.CurrentViewedImageIndex >= AppSettings.CurrentlyUnlockedAlbumImageFileList.Count)
                        {
                            AppSettings.CurrentViewedImageIndex = AppSettings.CurrentlyUnlockedAlbumImageFileList.Count - 1;
                        }
                        LoadAlbumImage();
                    }
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Sets the shared ReturnToMyAlbumsPage flag, resets this page's state and locks the album,
        /// then goes back, or to MyAlbums when there is no back entry.
        /// </summary>
        private void lockAlbumAppBarButton_Click(object sender, EventArgs e)
        {
            try
            {
                AppSettings.ReturnToMyAlbumsPage = true;
                ContentGrid.Children.Clear();
                AppSettings.CurrentViewedImageIndex = -1;
                AlbumImageGestureListener = null;
                TouchPanel.EnabledGestures = GestureType.None;

                AppSettings.LockAlbum();

                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    this.NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Reloads the current image so the size limits for the new orientation apply; an existing
        /// decrypted copy is reused without a wait dialog.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            try
            {
                LoadAlbumImage();
            }
            catch (Exception error)
            { }
        }

        /// <summary>
        /// Creates a new popup on each call; the ExportDialog starts its export worker from its own
        /// Loaded event.
        /// </summary>
        private void ShowExportDialog()
        {
            PopupExportDialog = new Popup();
            PopupExportDialog.Child = new ExportDialog();
            PopupExportDialog.IsOpen = true;
            PopupExportDialog.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hides the image grid and the app bar while the wait text shows; DismissWaitDialog
        /// restores only the grid, so the bar stays hidden until it is toggled.
        /// </summary>
        private void ShowWaitDialog(String waitMessage)
        {
            this.menuBarVisible = false;
            ApplicationBar.IsVisible = false;
            ContentGrid.Visibility = System.Windows.Visibility.Collapsed;
            WaitDialogText.Text = waitMessage;
            WaitDialogStackPanel.Visibility = Visibility.Visible;
        }

        private void DismissWaitDialog()
        {
            ContentGrid.Visibility = System.Windows.Visibility.Visible;
            WaitDialogStackPanel.Visibility = Visibility.Collapsed;
        }
    }
}
