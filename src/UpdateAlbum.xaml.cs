/*
 * Renames the currently unlocked album. Loaded shows the form with the current name selected when
 * AppSettings.CurrentlyUnlockedAlbum is set, and otherwise sets ReturnToMyAlbumsPage and leaves.
 * The update button builds an Album carrying the new trimmed name but the unlocked album's Id and
 * PasswordHash, passes it to AppSettings.UpdateAlbum, saves, and unlocks it again with the stored
 * CurrentlyUnlockedAlbumPassword before going back. A failed unlock sends the user toward the
 * album list with the return flag set, and the back key picks the album view or the list by
 * whether an album is still unlocked.
 */
#region Using Directives

using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json; 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
#endregion 

namespace PicLocker
{
    public partial class UpdateAlbum : PhoneApplicationPage
    {
        #region Constructors
        /// <summary>  
        /// Constructor  
        /// </summary>  
        public UpdateAlbum()
        {
            InitializeComponent();

            // Same light-theme check as the other pages; only the background image changes.
            Color backgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            if (backgroundColor == Colors.White)
            {
                var imgSourceConverter = new ImageSourceConverter();
                var imageBrush = new ImageBrush();
                imageBrush.ImageSource = imgSourceConverter.ConvertFromString("Images\\Background2.png") as ImageSource;
                LayoutRoot.Background = imageBrush;
            }
        }
        #endregion 
    
        #region Event Handlers
        /// <summary>  
        /// PhoneApplicationPage.Loaded event handler
        /// </summary>  
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            #region Try Block
            try
            {
                // The page is usable only with an unlocked album; without one the layout stays
                // hidden and the user is sent back toward the list.
                if (AppSettings.CurrentlyUnlockedAlbum != null)
                {
                    #region Load Update Album Page
                    LayoutRoot.Visibility = Visibility.Visible;

                    AlbumNameTextBox.Text = AppSettings.CurrentlyUnlockedAlbum.Name;

    			    AlbumNameErrorMessage.Text = "";

                    // The whole name is selected, so typing replaces it at once.
                    AlbumNameTextBox.SelectionStart = 0;
                    AlbumNameTextBox.SelectionLength = AlbumNameTextBox.Text.Length;
                    AlbumNameTextBox.Focus();
    			    #endregion
                }
                else
                {
                    // Set so NewAlbum, if it is next on the back stack, goes back again on seeing
                    // it; MyAlbums clears it on arrival.
                    AppSettings.ReturnToMyAlbumsPage = true;
                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                    else
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>  
        /// UpdateAlbumButton.Click event handler
        /// </summary>  
        private void UpdateAlbumButton_Click(object sender, RoutedEventArgs e)
        {
            #region Try Block

            try
            {
                bool proceed = true;
                AlbumNameErrorMessage.Text = "";

                #region Validate Album Name
                // A name of spaces only is rejected, and the name is reselected so the user can
                // retype it.
                if (AlbumNameTextBox.Text.Trim().Length <= 0)
                {
                    AlbumNameErrorMessage.Text = "Album needs a name!";
                    proceed = false;
                    AlbumNameTextBox.SelectionStart = 0;
                    AlbumNameTextBox.SelectionLength = AlbumNameTextBox.Text.Length;
                    AlbumNameTextBox.Focus();
                }
                #endregion

                #region Update Album
                if (proceed == true)
                {
                    #region Try Block
                    try
                    {
                        // Only the name changes: Id and PasswordHash are copied from the unlocked
                        // album, so the stored album keeps its identity and its existing password.
                        AppSettings.Album album = new AppSettings.Album();

                        album.Name = AlbumNameTextBox.Text.Trim();
                        album.Id = AppSettings.CurrentlyUnlockedAlbum.Id;
                        album.PasswordHash = AppSettings.CurrentlyUnlockedAlbum.PasswordHash;

                        // A false result is reported as a name clash ("Please pick another
                        // name!").
                        proceed = AppSettings.UpdateAlbum(album);
                        
                        if (proceed == true)
                        {
                            // Saved before unlocking again, so the rename is stored even if the
                            // unlock fails.
                            AppSettings.SaveAppSettings();
                            
                            bool unlockResult = false;
                            // This page never asks for the password, so it reuses the one kept in
                            // AppSettings from the earlier unlock.
                            unlockResult = AppSettings.UnlockAlbum(album.Id, AppSettings.CurrentlyUnlockedAlbumPassword);
                            
                            if (unlockResult == false)
                            {
                                // The flag makes pages on the back stack keep unwinding until the
                                // album list, instead of stopping at an album that is no longer
                                // unlocked.
                                AppSettings.ReturnToMyAlbumsPage = true;
                                proceed = false;
                                if (NavigationService.CanGoBack)
                                    NavigationService.GoBack();
                                else
                                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                            }
                        }
                        else
                        {
                            AlbumNameErrorMessage.Text = "Please pick another name!";
                            AlbumNameTextBox.SelectionStart = 0;
                            AlbumNameTextBox.SelectionLength = AlbumNameTextBox.Text.Length;
                            AlbumNameTextBox.Focus();
                        }
                    }
                    catch (Exception) { proceed = false; }
                    #endregion

                    // Leaves only when the rename took and the album was unlocked again.
                    if (proceed == true)
                    {
                        // Normally returns to the page beneath; AlbumView.xaml is the fallback
                        // when there is no history.
                        if (NavigationService.CanGoBack)
                            NavigationService.GoBack();
                        else
                            NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                    }
                }
                #endregion
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        /// Handles back itself and cancels the phone's own back. With an album still unlocked the
        /// fallback target is the album view; otherwise the return flag is set and the fallback is
        /// the album list.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region Try Block

            try
            {
                if (AppSettings.CurrentlyUnlockedAlbum != null)
                {
                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                    else
                        NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
                else
                {
                    AppSettings.ReturnToMyAlbumsPage = true;
                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                    else
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
                // This page navigates itself, so the phone's own back is cancelled.
                e.Cancel = true;
            }
            catch (Exception) { }
            #endregion
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Hidden on leaving, so the form only reappears once Loaded confirms an album is
            // unlocked.
            LayoutRoot.Visibility = Visibility.Collapsed;
        }
      #endregion
    }
}
