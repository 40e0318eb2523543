/*
 * Lists the stored albums as tappable rows and hands the chosen album to the unlock page. On every
 * Loaded it clears the ReturnToMyAlbumsPage flag, reloads settings, calls AppSettings.LockAlbum
 * and rebuilds the list from AppSettings.GetAlbumList, storing each Album in its row's Tag; the
 * tap handler reads that Tag back into AppSettings.CurrentlySelectedAlbum before going to
 * UnlockAlbum.xaml. When the page is opened with a FileId query value, it also pulls that picture
 * from the media library into AppSettings.PictureLibrarySharedImage, once, guarded by
 * PictureImportCompleted. The menu and app bar handlers only navigate, and the back key clears the
 * album state shared through AppSettings.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;

#endregion

namespace PicLocker
{
    public partial class MyAlbums : PhoneApplicationPage
    {
        /// <summary>
        /// Set only in the constructor, when the phone's background is white, and read while
        /// building rows to choose the darker lock icon.
        /// </summary>
        private bool lightTheme = false;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public MyAlbums()
        {
            InitializeComponent();

            // Light theme is detected by comparing the system background resource with white; any
            // other background keeps the XAML background and the default icon.
            Color backgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            if (backgroundColor == Colors.White)
            {
                lightTheme = true;
                var imgSourceConverter = new ImageSourceConverter();
                var imageBrush = new ImageBrush();
                // The cast uses as, so a conversion result that is not an ImageSource gives a null
                // source instead of an exception.
                imageBrush.ImageSource = imgSourceConverter.ConvertFromString("Images\\Background2.png") as ImageSource;
                LayoutRoot.Background = imageBrush;
            }
        }
        #endregion

        #region PhoneApplicationPage Event Handlers
        /// <summary>
        /// PhoneApplicationPage.Loaded event handler
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            #region Try Block

            // The outer try means an exception anywhere leaves the page showing whatever was built
            // so far, with no message to the user.
            try
            {
                #region Load My Albums List

                // Other pages set this flag to unwind back to this page (NewAlbum's Loaded goes
                // back when it sees it); clearing it on arrival stops later pages from bouncing
                // straight back.
                if (AppSettings.ReturnToMyAlbumsPage == true)
                    AppSettings.ReturnToMyAlbumsPage = false;

                // Runs on each arrival, including back navigation, so the list below is built from
                // freshly loaded settings after LockAlbum has been called.
                AppSettings.LoadAppSettings();
                AppSettings.LockAlbum();

                // Gesture recognition is switched off while this page shows, whatever a previous
                // page had enabled.
                TouchPanel.EnabledGestures = GestureType.None;

                #region Load My Albums List Try Block

                try
                {
                    // Cleared before the list is built so no earlier choice survives; only a tap
                    // on a row sets it again.
                    AppSettings.CurrentlySelectedAlbum = null;
                    // A null list skips the rebuild and leaves the ListBox as it was; an empty
                    // list still clears it and adds nothing.
                    List<AppSettings.Album> albums = AppSettings.GetAlbumList();
                    if (albums != null)
                    {
                        // Loaded fires on each return to the page, so without this clear every
                        // album would be appended again.
                        MyAlbumsList.Items.Clear();
                        ListBoxItem albumListBoxItem;
                        StackPanel albumStackPanel;
                        Image albumImage;
                        ImageSourceConverter imgSourceConverter;
                        TextBlock albumTextBlock;
                        // Each album becomes a 96-pixel-high row holding a lock icon and then its
                        // name, laid out left to right.
                        foreach (AppSettings.Album alb in albums)
                        {
                            albumListBoxItem = new ListBoxItem();
                            albumListBoxItem.Height = 96;

                            albumStackPanel = new StackPanel();
                            albumStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            albumStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                            albumStackPanel.VerticalAlignment = VerticalAlignment.Center;
                            albumStackPanel.Margin = new Thickness(5);

                            albumImage = new Image();
                            imgSourceConverter = new ImageSourceConverter();

                            // Dark icon on the light background, light icon otherwise.
                            if(lightTheme == true)
                                albumImage.Source = imgSourceConverter.ConvertFromString("Images\\Locked2.png") as ImageSource;
                            else
                                albumImage.Source = imgSourceConverter.ConvertFromString("Images\\Locked.png") as ImageSource;

                            albumImage.Height = 35;
                            albumImage.Margin = new Thickness(10, 5, 10, 5);
                            albumImage.HorizontalAlignment = HorizontalAlignment.Center;
                            albumImage.VerticalAlignment = VerticalAlignment.Center;

                            albumTextBlock = new TextBlock();
                            albumTextBlock.Text = alb.Name;
                            albumTextBlock.Height = 34;
                            albumTextBlock.Margin = new Thickness(10, 5, 5, 5);
                            albumTextBlock.FontSize = 24;

                            albumStackPanel.Children.Add(albumImage);
                            albumStackPanel.Children.Add(albumTextBlock);

                            albumListBoxItem.Content = albumStackPanel;
                            // The Album object itself is kept in Tag, and the tap handler casts it
                            // back, so Tag must hold an AppSettings.Album.
                            albumListBoxItem.Tag = alb;
                            // Because the tap is handled per row, tapping an already selected row
                            // still fires it, which a SelectionChanged handler would not.
                            albumListBoxItem.MouseLeftButtonUp += new MouseButtonEventHandler(listBoxItem_MouseLeftButtonUp);

                            MyAlbumsList.Items.Add(albumListBoxItem);
                        }
                    }
                }
                catch (Exception) { }
                #endregion Load My Albums List Try Block

                #endregion Load My Albums List

                #region Load Picture Shared From Local Library

                #region Load Picture Shared From Local Library Try Block

                try
                {
                    // A FileId query value is a media-library token; GetPictureFromToken turns it
                    // back into the picture.
                    IDictionary<string, string> queryStrings = NavigationContext.QueryString;
        			if (queryStrings.ContainsKey("FileId"))
        			{
                        // Loaded runs again whenever the page is returned to while the same query
                        // string is still present, so this flag keeps the picture from being
                        // fetched and prompted for again.
                        if (AppSettings.PictureImportCompleted == false)
                        {
    					    var mediaLib = new MediaLibrary();
                            Picture picture = mediaLib.GetPictureFromToken(queryStrings["FileId"]);
                            // The image is held in AppSettings until an album is unlocked; Cancel
                            // drops it below, OK keeps it.
                            AppSettings.PictureLibrarySharedImage = picture.GetImage();

                            MessageBoxResult msgResult = MessageBox.Show("Please unlock a library and the picture will be automatically added to it", "Import Picture", MessageBoxButton.OKCancel);
                            if (msgResult == MessageBoxResult.Cancel)
                                AppSettings.PictureLibrarySharedImage = null;

                            // Set whichever button was pressed, so the prompt appears only once.
                            AppSettings.PictureImportCompleted = true;
                        }
        			}
                }
                catch (Exception) { }
                #endregion Load Picture Shared From Local Library Try Block

                #endregion Load Picture Shared From Local Library
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        /// Reads the Album from the tapped row and opens the unlock page only when the album has a
        /// non-blank name, a non-empty hash and a non-empty id. If the Tag is not an Album or the
        /// name is null, the exception lands in the catch and the selection is cleared.
        /// </summary>
        private void listBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            #region Try Block

            try
            {
                ListBoxItem currentAlbumItemListBox = (ListBoxItem)sender;
                AppSettings.Album albumTag = null;
                
                albumTag = (AppSettings.Album)currentAlbumItemListBox.Tag;

                if (albumTag != null
                    && albumTag.Name.Trim() != ""
                    && albumTag.PasswordHash != ""
                    && albumTag.Id != "")
                {
                    // The URI carries no album id, so the choice reaches the unlock page only
                    // through this shared field.
                    AppSettings.CurrentlySelectedAlbum = albumTag;
                    NavigationService.Navigate(new Uri("/UnlockAlbum.xaml", UriKind.Relative));
                }
            }
            catch (Exception)
            {
                AppSettings.CurrentlySelectedAlbum = null;
            }
            #endregion
        }

        private void aboutMenuItem_Click(object sender, EventArgs e)
        {
            #region Try Block

            try
            {
                // Navigation exceptions are ignored and the user stays on this page.
                NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
            }
            catch (Exception) { }
            #endregion
        }

        private void optionsMenuItem_Click(object sender, EventArgs e)
        {
            #region Try Block

            try
            {
                // Navigation exceptions are ignored and the user stays on this page.
                NavigationService.Navigate(new Uri("/Options.xaml", UriKind.Relative));
            }
            catch (Exception) { }
            #endregion
        }

        private void addAlbumAppBarButton_Click(object sender, EventArgs e)
        {
            #region Try Block

            try
            {
                // Navigation exceptions are ignored and the user stays on this page.
                NavigationService.Navigate(new Uri("/NewAlbum.xaml", UriKind.Relative));
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        /// Clears all album state in AppSettings, setting the viewed index to -1, outside any valid
        /// index. e.Cancel is left untouched, so the phone's own back navigation still goes ahead
        /// from this page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region Try Block

            try
            {
                AppSettings.CurrentlySelectedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                AppSettings.CurrentViewedImageIndex = -1;
                AppSettings.CurrentlyUnlockedAlbumPassword = "";
            }
            catch (Exception) { }
            #endregion
        }
       #endregion
    }
}
