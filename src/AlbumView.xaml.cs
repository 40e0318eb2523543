using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using Microsoft.Phone;
using System.Windows.Media;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows.Controls.Primitives;

namespace PicLocker
{
    /// <summary>
    /// Lets the user view an album.
    /// </summary>
    public partial class AlbumView : PhoneApplicationPage
    {
        /// <summary>
        /// Kept as fields so the chooser and camera tasks, and the popup, stay referenced after the
        /// click handlers that create them return.
        /// </summary>
        PhotoChooserTask photoChooserTask;
        CameraCaptureTask cameraCaptureTask;
        Popup PopupExportDialog;



        #region Page methods.



        /// <summary>
        /// Constructor version #1.
        /// </summary>
        public AlbumView()
        {
            // Attaches event-handling code to the
            // XAML-defined visual elements on this content page.
            InitializeComponent();


            //-------------------------------------------------------------------
            // Make the initial appearance and theme appear consistent
            // with the App resources:
            //-------------------------------------------------------------------
            // Make sure the page layout is visible:
            this.LayoutRoot.Visibility = Visibility.Visible;


            // If the user has changed Phone Background color to 'White'
            // use 'Background2.png':
            Color phoneThemeBackgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            // The theme resource is read once, at construction, so the background only follows
            // theme changes made before this page instance is created.
            if (phoneThemeBackgroundColor == Colors.White)
            {
                // Both branches differ only in the image path, which is relative to the app
                // package.
                ImageSourceConverter converter;
                ImageBrush backgroundImage;
                converter = new ImageSourceConverter();
                backgroundImage = new ImageBrush();
                backgroundImage.ImageSource = (ImageSource)converter.ConvertFromString("Images\\Background2.png");
                this.LayoutRoot.Background = backgroundImage;
                // The converter is only needed to turn the path string into an ImageSource, and
                // the brush keeps that source.
                converter = null;
            }
            // Otherwise, use the defalt 'Background.png' image:
            else
            {
                ImageSourceConverter converter;
                ImageBrush backgroundImage;
                converter = new ImageSourceConverter();
                backgroundImage = new ImageBrush();
                backgroundImage.ImageSource = (ImageSource)converter.ConvertFromString("Images\\Background.png");
                this.LayoutRoot.Background = backgroundImage;
                converter = null;
            }
            //-------------------------------------------------------------------
        }




        /// <summary>
        /// Loads when the page loads.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Every failure here is swallowed; the wait dialog is still removed.
            try
            {
                //-------------------------------------------------------------------
                // This page may need to return to the 'MyAlbums.xaml' page.
                // If so, 'ReturnToMyAlbumsPage' should been set to 'true'                
                //-------------------------------------------------------------------
                if (AppSettings.ReturnToMyAlbumsPage)
                {
                    // Cleanly return to the 'MyAlbums.xaml' page:-
                    if (NavigationService.CanGoBack)
                    {
                        // Going back is preferred so this page leaves the back stack instead of
                        // stacking another albums page on top.
                        NavigationService.GoBack();
                    }
                    else
                    {
                        // Reached only when there is no page to go back to, for example when this
                        // page is the first in the journal.
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }



                //-------------------------------------------------------------------
                // Otherwise, should load images in this album...
                //-------------------------------------------------------------------
                else
                {
                    // Display wait dialog
                    // (as images may take time to load):--
                    ShowWaitDialog("Decrypting images...");



                    // Configure touch gestures:-
                    TouchPanel.EnabledGestures = (GestureType.None);




                    //-------------------------------------------------------------------
                    // Check to see if there is a decrypted Picture from a 'Share...'
                    // from the device's 'Picture Library' which needs to already be
                    // included in the album (and to be encypted):-
                    //-------------------------------------------------------------------
                    if (AppSettings.PictureLibrarySharedImage != null)
                    {
                        // The name uses a 12-hour clock (hh) with an AM/PM marker (tt) and second
                        // precision, so two shares within the same second produce the same file
                        // name.
                        AppSettings.AddImageToCurrentlyUnlockedAlbum(
                                    String.Format("PicLocker-{0:yyyy-MM-dd_hh-mm-ss-tt}.jpg", DateTime.Now),
                                    AppSettings.PictureLibrarySharedImage
                                );


                        // Clear the potential Picture from a 'Share...' from the device's
                        // 'Picture Library':-
                        AppSettings.PictureLibrarySharedImage = null;
                    }



                    // Load current album images:-
                    LoadAlbumImages();
                }



                // Remove wait dialog:-
                DismissWaitDialog();
            }
            catch (Exception ex)
            {
                DismissWaitDialog();
            }
        }



        #endregion





        #region Load all images in this album.




        /// <summary>
        /// Loads all images in current album.
        /// </summary>
        private void LoadAlbumImages()
        {
            // Failures anywhere while loading are swallowed, so a failure yields a partly filled
            // or empty grid rather than an error.
            try
            {
                // The grid is cleared first so a reload, for example after adding an image, does
                // not duplicate thumbnails.
                this.AlbumImagesWrapPanel.Children.Clear();
                

                
                //-------------------------------------------------------------------
                // Ensure an album is actually unlocked and is active:
                //-------------------------------------------------------------------
                if ((AppSettings.CurrentlyUnlockedAlbum == null) ||
                    (AppSettings.CurrentlyUnlockedAlbumPassword == ""))
                {
                    // Ensure passwords for current album are cleared:-
                    AppSettings.CurrentlyUnlockedAlbumPassword = "";
                    // The selected album is cleared together with the password, so the albums page
                    // starts with no album selected.
                    AppSettings.CurrentlySelectedAlbum = null;


                    // Clear out previous albums (safety code):-
                    this.AlbumImagesWrapPanel.Children.Clear();


                    // Cleanly return to the 'MyAlbums.xaml' page:-
                    if (NavigationService.CanGoBack)
                    {
                        // Without an unlocked album and password, nothing in this album can be
                        // shown, so the page leaves at once.
                        NavigationService.GoBack();
                    }
                    else
                    {
                        // Reached only when there is no page to go back to, for example when this
                        // page is the first in the journal.
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }



                else
                {
                    //-------------------------------------------------------------------
                    // Display current album-name at the top of the page:-
                    //-------------------------------------------------------------------
                    PageTitle.Text = AppSettings.CurrentlyUnlockedAlbum.Name;
                    // The constructor already sets visibility, but this set repeats it for each
                    // reload.
                    this.LayoutRoot.Visibility = Visibility.Visible;




                    //-------------------------------------------------------------------
                    // Loop through all image-files stored in album folder.
                    // Decrypt and display Thumbnails of them.
                    //-------------------------------------------------------------------
                    try
                    {
                        // Only the existence of the "unlocked" folder is checked; the thumbnails
                        // subfolder is assumed to exist beneath it.
                        if (AppSettings.PiclockerIsolatedStorageFile.DirectoryExists(AppSettings.CurrentlyUnlockedAlbumFolder))
                        {
                            // GetFileNames returns bare file names without folder paths, so the
                            // folder prefix is added again when each file is opened.
                            string[] filelist = AppSettings.PiclockerIsolatedStorageFile.GetFileNames(@"\unlocked\thumbnails\*");
                            // The list and viewed index are rebuilt only when a listing is
                            // returned, so any earlier state is replaced on every reload.
                            if (filelist != null)
                            {
                                // The file list is reset here and grows in the same order as
                                // thumbnails are added, so list position and thumbnail Tag stay in
                                // step.
                                AppSettings.CurrentlyUnlockedAlbumImageFileList = new List<string>();
                                // -1 means no image is being viewed, and the image view page
                                // treats it as a reason to return.
                                AppSettings.CurrentViewedImageIndex = -1;
                                
                                // Files are shown in the order GetFileNames returns them; no sort
                                // is applied.
                                foreach (string imageFile in filelist)
                                {
                                    // The check is case-insensitive and uses Contains, not
                                    // EndsWith, so any name holding ".jpg", ".jpeg" or ".png"
                                    // anywhere passes. Every match is decoded as JPEG, whatever
                                    // its extension.
                                    if ((imageFile.Trim().ToLower().Contains(".jpg")) ||
                                        (imageFile.Trim().ToLower().Contains(".jpeg")) ||
                                        (imageFile.Trim().ToLower().Contains(".png")))
                                    {
                                        // A file that fails to open or decode is skipped by
                                        // itself. It is added neither to the list nor to the grid,
                                        // so the indexes of the remaining images stay consecutive.
                                        IsolatedStorageFileStream fs = null;
                                        try
                                        {
                                            //-----------------------------------------------------------
                                            // Decrypt the image from its file:-
                                            // (Done within a 'try ... catch' to handle
                                            // possible corruption in encrypted file)
                                            //-----------------------------------------------------------
                                            Image albumImage = new Image();
                                            // The stream is closed on success, and by the catch
                                            // if decoding throws.
                                            fs = AppSettings.PiclockerIsolatedStorageFile.OpenFile(
                                                @"\unlocked\thumbnails\" + imageFile, FileMode.Open, FileAccess.Read);
                                            // The decode happens before the list Add, so a failed
                                            // decode never leaves a list entry without a
                                            // thumbnail.
                                            WriteableBitmap bmp = PictureDecoder.DecodeJpeg(fs);


                                            // Add to existing album image list:-
                                            AppSettings.CurrentlyUnlockedAlbumImageFileList.Add(imageFile);
                                            

                                            // Prepare new image-item (containing Thumbnail):-
                                            albumImage.Source = bmp;
                                            // UniformToFill crops each thumbnail to fill the fixed
                                            // square instead of letterboxing it.
                                            albumImage.Stretch = System.Windows.Media.Stretch.UniformToFill;
                                            // Equal minimum and maximum sizes pin every thumbnail
                                            // to a 100 by 100 square, so the WrapPanel lays them
                                            // out as an even grid.
                                            albumImage.MinWidth = AppSettings.ThumbnailImageWidth;
                                            albumImage.MinHeight = AppSettings.ThumbnailImageHeight;
                                            albumImage.MaxWidth = AppSettings.ThumbnailImageWidth;
                                            albumImage.MaxHeight = AppSettings.ThumbnailImageHeight;
                                            // A 7-pixel margin on every side leaves a 14-pixel gap
                                            // between neighbouring thumbnails.
                                            albumImage.Margin = new Thickness(7);
                                            // The Tag is the index of this file in
                                            // CurrentlyUnlockedAlbumImageFileList, taken just
                                            // after the Add. For example, the third thumbnail
                                            // added gets Tag 2.
                                            albumImage.Tag = AppSettings.CurrentlyUnlockedAlbumImageFileList.Count - 1;
                                            // Each thumbnail gets its own handler, and the handler
                                            // reads the Tag to learn which image was tapped.
                                            albumImage.MouseLeftButtonUp += new MouseButtonEventHandler(albumImage_MouseLeftButtonUp);


                                            // Add the new image-item to already-existing WrapPanel:-
                                            this.AlbumImagesWrapPanel.Children.Add(albumImage);


                                            // Close the opened 'IsolatedStorageFileStream' because it is no
                                            // longer needed.
                                            fs.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            if (fs != null) fs.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what happens when album-image is clicked.
        /// Takes user to 'AlbumImageView2.xaml' for content display.
        /// </summary>
        private void albumImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any failure, including a sender that is not an Image or a Tag that is not an int, is
            // swallowed and the tap does nothing.
            try
            {
                //-------------------------------------------------------------------
                // Get index of image which was clicked:-
                //-------------------------------------------------------------------
                Image clickedImage = (Image)sender;
                // Tags are set only in LoadAlbumImages, always to a non-negative list index, so
                // this -1 holds only if the cast is skipped.
                int imageIndex = -1;
                imageIndex = (int)clickedImage.Tag;
                // Only a non-negative index opens the viewer, because the viewer treats a negative
                // index as a reason to return.
                if (imageIndex >= 0)
                {
                    // Display wait dialog
                    // (as images may take time to load):--
                    ShowWaitDialog("Decrypting images...");

                    // Take user to image view page
                    // (passing also count so no decrypting needed):-
                    AppSettings.CurrentViewedImageIndex = imageIndex;
                    // Thumbnails are dropped before leaving the page to release their bitmaps;
                    // returning to this page runs Loaded again, which rebuilds them.
                    this.AlbumImagesWrapPanel.Children.Clear();
                    // The viewer reads the chosen image from AppSettings.CurrentViewedImageIndex,
                    // not from the URI.
                    NavigationService.Navigate(new Uri("/AlbumImageView2.xaml", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what happens when the lock album button is clicked.
        /// </summary>
        private void lockAlbumAppBarButton_Click(object sender, EventArgs e)
        {
            // The flag is set before navigating, so that if this page is shown again its Loaded
            // handler goes on back to the albums page instead of loading images.
            try
            {
                // Ensures that the 'MyAlbums.xaml' page knows that it is returning:-
                AppSettings.ReturnToMyAlbumsPage = true;

                // Clear out previous albums (safety code):-
                this.AlbumImagesWrapPanel.Children.Clear();


                // Ensure password is relocked and settings are cleaned:-
                AppSettings.LockAlbum();


                // We cannot go back as album is no longer unlocked.
                // Cleanly return to the 'MyAlbums.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // The album is locked before navigating, so the albums page never sees a
                    // half-open album.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Gets called when the device's BACK button is pressed.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // The back press is cancelled, so only the navigation below takes place.
            try
            {
                // Ensures that the 'MyAlbums.xaml' page knows that it is returning:-
                AppSettings.ReturnToMyAlbumsPage = true;

                // Clear out previous albums (safety code):-
                this.AlbumImagesWrapPanel.Children.Clear();


                // Ensure password is relocked and settings are cleaned up:-
                AppSettings.LockAlbum();


                // Cleanly return to the 'MyAlbums.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // The album is locked before leaving, so pressing back always relocks it.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
                e.Cancel = true;
            }
            catch (Exception ex)
            {
            }
        }



        #endregion





        #region The 'ApplicationBarIconButton's.







        #region Add image to album from here.

        // -----------------------------------------------------------------------------
        //
        // Deals with:-
        //
        // 1) Capturing image from Phone's photo album.
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Deals with what happens when the 'AddImage' button is clicked.
        /// Allows picking up of an image from Phone.
        /// </summary>
        private void addImageAppBarButton_Click(object sender, EventArgs e)
        {
            // The wait dialog stays up until photoChooserTask_Completed dismisses it, including
            // when the user cancels the chooser.
            try
            {
                // Display wait dialog
                // (as images may take time to load):--
                ShowWaitDialog("Encrypting Image...");



                // Attach the PhotoChooserTask object
                // and use its command controls to get an image into app:-
                photoChooserTask = new PhotoChooserTask();
                // A new task object and handler are created on every click, so each handler
                // belongs only to its own task instance.
                photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
                // Show leaves the app, and the result arrives through the Completed event when the
                // app is resumed.
                photoChooserTask.Show();
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Gets executed after a Photo has been chosen.
        /// </summary>
        void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // The wait dialog is removed even if adding the image throws.
            try
            {
                // If choice was made then accept it:-
                if (e != null)
                    if (e.TaskResult == TaskResult.OK)
                    {
                        // Process the chosen image:-
                        string originalFile = e.OriginalFileName;
                        // Only the last path segment is kept as the album file name.
                        if (originalFile.Contains("\\"))
                        {
                            // Substring keeps the final backslash, and Replace then strips it. For
                            // example, "\a\b\pic.jpg" becomes "\pic.jpg", then "pic.jpg".
                            originalFile = originalFile.Substring(originalFile.LastIndexOf("\\")).Replace("\\", "");
                        }
                        // This runs only for an OK result; on cancel, ChosenPhoto is not used.
                        AppSettings.AddImageToCurrentlyUnlockedAlbum(originalFile, e.ChosenPhoto);


                        // Force reload of all images in album:-
                        LoadAlbumImages();
                    }



                //-------------------------------------------------------------------
                // Remove wait dialog in any case:-
                //-------------------------------------------------------------------
                // Remove wait dialog:-
                DismissWaitDialog();
            }
            catch (Exception ex)
            {
                DismissWaitDialog();
            }
        }



        #endregion










        #region Take new image for album from camera here.

        // -----------------------------------------------------------------------------
        //
        // Deals with:-
        //
        // 1) Capturing image from camera device.
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Deals with what happens when the 'TakeCameraPhoto' button is clicked.
        /// Allows taking of an image from Phone.
        /// </summary>
        private void takeCameraPhotoAppBarButton_Click(object sender, EventArgs e)
        {
            // The wait dialog stays up until cameraCaptureTask_Completed dismisses it.
            try
            {
                // Display wait dialog
                // (as images may take time to load):--
                ShowWaitDialog("Encrypting Image...");



                // Attach the CameraCaptureTask object
                // and use its command controls to get an image into app:-
                cameraCaptureTask = new CameraCaptureTask();
                // A new task object and handler are created on every click, so each handler
                // belongs only to its own task instance.
                cameraCaptureTask.Completed += new EventHandler<PhotoResult>(cameraCaptureTask_Completed);
                // Show leaves the app for the camera, and the result arrives through the Completed
                // event.
                cameraCaptureTask.Show();
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Gets executed after a Photo has been taken.
        /// </summary>
        void cameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            // The wait dialog is removed even if adding the image throws.
            try
            {
                // If choice was made then accept it:-
                if (e != null)
                    if (e.TaskResult == TaskResult.OK)
                    {
                        // Display wait dialog
                        // (as images may take time to load):--
                        ShowWaitDialog("Encrypting Image...");



                        // Process the chosen photo image:-
                        string originalFile = e.OriginalFileName;
                        // Only the last path segment is kept as the album file name.
                        if (originalFile.Contains("\\"))
                        {
                            // Substring keeps the final backslash, and Replace then strips it. For
                            // example, "\x\y\cam.jpg" becomes "cam.jpg".
                            originalFile = originalFile.Substring(originalFile.LastIndexOf("\\")).Replace("\\", "");
                        }



                        // Display wait dialog
                        // (as images may take time to load):--
                        ShowWaitDialog("Encrypting Image...");



                        // Add to currently unlocked album:-
                        AppSettings.AddImageToCurrentlyUnlockedAlbum(originalFile, e.ChosenPhoto);



                        // Display wait dialog
                        // (as images may take time to load):--
                        ShowWaitDialog("Encrypting Image...");



                        // Force reload of all images in album:-
                        LoadAlbumImages();
                    }



                //-------------------------------------------------------------------
                // Remove wait dialog in any case:-
                //-------------------------------------------------------------------
                // Remove wait dialog:-
                DismissWaitDialog();
            }
            catch (Exception ex)
            {
                DismissWaitDialog();
            }
        }



        #endregion










        /// <summary>
        /// Deals with what happens when the delete album button is clicked.
        /// </summary>
        private void deleteAlbumAppBarButton_Click(object sender, EventArgs e)
        {
            // Any failure during deletion is swallowed, and the page stays where it is.
            try
            {
                // Ask for confirmation if set:-
                MessageBoxResult confirmDialog = MessageBoxResult.No;
                // The result defaults to No, so when confirmation is on, only an explicit OK
                // proceeds.
                if (AppSettings.showDeleteConfirmation)
                {
                    // On this message box, Cancel or dismissing it returns a result other than OK,
                    // and the album is kept.
                    confirmDialog = MessageBox.Show("Are you sure you want to delete this Album?",
                                                                        "Delete Album", MessageBoxButton.OKCancel);
                }
                // When confirmation is off, the album is deleted without asking.
                if (confirmDialog == MessageBoxResult.OK || !AppSettings.showDeleteConfirmation)
                {
                    // Ensures that the 'MyAlbums.xaml' page knows that it is returning:-
                    AppSettings.ReturnToMyAlbumsPage = true;

                    // Clear out previous albums (safety code):-
                    this.AlbumImagesWrapPanel.Children.Clear();


                    // Delete the Album:-
                    AppSettings.DeleteAlbum(AppSettings.CurrentlyUnlockedAlbum);


                    // We cannot go back as album is no longer unlocked.
                    // Cleanly return to the 'MyAlbums.xaml' page:-
                    if (NavigationService.CanGoBack)
                    {
                        // The album is deleted before navigating, and the flag set above stops
                        // this page from reloading if it is shown again.
                        NavigationService.GoBack();
                    }
                    else
                    {
                        // Reached only when there is no page to go back to, for example when this
                        // page is the first in the journal.
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what happens when the 'updateAlbumMenuItem' menu item is clicked.
        /// Displays the 'update album' dialog.
        /// </summary>
        private void updateAlbumMenuItem_Click(object sender, EventArgs e)
        {
            // The wait dialog is not dismissed here; it stays until this page is loaded again or
            // the dialog is otherwise dismissed.
            try
            {
                // Display wait dialog
                // (as images may take time to load):--
                ShowWaitDialog("Updating Album...");


                // Take user to the 'UpdateAlbum.xaml' page:-
                NavigationService.Navigate(new Uri("/UpdateAlbum.xaml", UriKind.Relative));
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what happens when the album title is clicked.
        /// Displays the 'update album' dialog.
        /// </summary>
        private void PageTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This has the same effect as the "update album" menu item, so tapping the title also
            // opens the update page.
            try
            {
                // Display wait dialog
                // (as images may take time to load):--
                ShowWaitDialog("Updating Album...");


                // Take user to the 'UpdateAlbum.xaml' page:-
                NavigationService.Navigate(new Uri("/UpdateAlbum.xaml", UriKind.Relative));
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what happens when the 'exportAlbumMenuItem' menu item is clicked.
        /// Displays the 'Export ....' dialog.
        /// </summary>
        private void exportAlbumMenuItem_Click(object sender, EventArgs e)
        {
            // The application bar is hidden so it cannot sit over the popup;
            // PopupExportDialog_Closed shows it again.
            try
            {
                // Hide the 'Application Bar':-
                this.ApplicationBar.IsVisible = false;


                // Open the 'eport...' dialog:-
                ShowExportDialog();
            }
            catch (Exception ex)
            {
            }
        }



        #endregion










        #region Dialogs.



        /// <summary>
        /// Shows the 'ExportDialog.xaml' dialog.
        /// </summary>
        private void ShowExportDialog()
        {
            // Each call builds a new popup and handler, so the closed handler belongs only to this
            // popup instance.
            PopupExportDialog = new Popup();
            // The constructor argument is passed as given to ExportDialog.
            PopupExportDialog.Child = new ExportDialog(true);
            PopupExportDialog.Closed += new EventHandler(PopupExportDialog_Closed);
            // Setting IsOpen shows the popup; its Closed event fires when it is closed, which
            // restores the application bar.
            PopupExportDialog.IsOpen = true;
            PopupExportDialog.Visibility = Visibility.Visible;
        }




        /// <summary>
        /// Restores the 'Application Bar' when the 'PopupExportDialog' popup closes.
        /// </summary>
        private void PopupExportDialog_Closed(object sender, EventArgs e)
        {
            // Restore the 'Application Bar':-
            this.ApplicationBar.IsVisible = true;
        }




        /// <summary>
        /// Displays wait dialog while waiting.
        /// </summary>
        private void ShowWaitDialog(string waitMessage)
        {
            // Shows the wait dialog:-
            WaitDialogStackPanel.Visibility = Visibility.Visible;
            // The thumbnails are collapsed while waiting so they cannot be tapped during a long
            // operation.
            AlbumImagesScrollViewer.Visibility = Visibility.Collapsed;
            // The application bar is hidden so no other command can start while the wait dialog
            // shows.
            this.ApplicationBar.IsVisible = false;
            // Callers pass their own message, and DismissWaitDialog puts back the default text.
            WaitDialogText.Text = waitMessage;
        }




        /// <summary>
        /// Removes wait dialog when done.
        /// </summary>
        private void DismissWaitDialog()
        {
            // Restores all other items:-
            WaitDialogStackPanel.Visibility = Visibility.Collapsed;
            // The show and hide steps mirror each other, so every ShowWaitDialog needs a matching
            // DismissWaitDialog.
            AlbumImagesScrollViewer.Visibility = Visibility.Visible;
            // This makes the application bar visible unconditionally, even if it was hidden for
            // another reason.
            this.ApplicationBar.IsVisible = true;


            // Resets the wait message for next time:-
            WaitDialogText.Text = "Decrypting Images...";
        }



        #endregion
    }
}
