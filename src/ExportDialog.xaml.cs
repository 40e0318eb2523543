/*
 * Exports either the currently viewed image or the whole unlocked album to the phone's picture
 * library from inside a popup. On load it starts a BackgroundWorker. When AppSettings asks for
 * confirmation, the worker posts a message box to the UI thread and spins until the shared result
 * field changes from None. It then runs the export and, if status reporting is on, waits the same
 * way for a status box. When the worker completes, the control closes the Popup that hosts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace PicLocker
{
    public partial class ExportDialog : UserControl
    {
        private BackgroundWorker ImageExportBackgroundWorker;
        /// <summary>
        /// Written by the message-box methods on the UI thread and polled by the worker; None means
        /// no answer yet.
        /// </summary>
        private MessageBoxResult result;
        /// <summary>
        /// Set by the constructor; false, the parameterless default, exports only the current
        /// image.
        /// </summary>
        private Boolean ExportFullAlbum = false;

        public ExportDialog()
        {
            InitializeComponent();
            Visibility = System.Windows.Visibility.Visible;
            ExportDialogText.Text = "Exporting Image...";
        }

        public ExportDialog(Boolean exportFullAlbum)
        {
            InitializeComponent();
            Visibility = System.Windows.Visibility.Visible;
            ExportFullAlbum = exportFullAlbum;
            if (ExportFullAlbum)
            {
                ExportDialogText.Text = "Exporting Album...";
            }
            else
            {
                ExportDialogText.Text = "Exporting Image...";
            }
        }

        /// <summary>
        /// The worker starts as soon as the control is loaded, so the export begins when the popup
        /// opens.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ImageExportBackgroundWorker = new BackgroundWorker();
            ImageExportBackgroundWorker.DoWork += new DoWorkEventHandler(ImageExportBackgroundWorker_DoWork);
            ImageExportBackgroundWorker.RunWorkerAsync();
            ImageExportBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImageExportBackgroundWorker_RunWorkerCompleted);
        }

        private void ImageExportBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (AppSettings.showExportConfirmation == true)
                {
                    result = MessageBoxResult.None;

                    if (ExportFullAlbum == true)
                    {
                        Dispatcher.BeginInvoke(new Action<string>(ShowConfirmationMessageBox), "Are you sure you want to export this Album to the Phone's Picture Library? This may take a while depending on the size of the Album");
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action<string>(ShowConfirmationMessageBox), "Are you sure you want to export this Image to the Phone's Picture Library?");
                    }

                    // Busy-waits on the worker thread until ShowConfirmationMessageBox stores the
                    // user's OK or Cancel answer.
                    while (result == MessageBoxResult.None)
                    {
                        System.Threading.Thread.SpinWait(10);
                    }
                }

                // When confirmation is turned off, result is never set, so the second condition
                // alone allows the export.
                if ((result == MessageBoxResult.OK) || (AppSettings.showExportConfirmation == false))
                {
                    // A single-image export needs a current index; a full-album export does not.
                    if ((AppSettings.CurrentViewedImageIndex > -1) || (ExportFullAlbum == true))
                    {
                        try
                        {
                            Boolean exportSuccess = false;
                            if (ExportFullAlbum == true)
                            {
                                exportSuccess = AppSettings.ExportAlbumToPicturesLibrary();
                            }
                            else
                            {
                                // The same name cleanup the image view uses for deletion: any
                                // unlocked\ text is removed and the name is trimmed.
                                String filename = AppSettings.CurrentlyUnlockedAlbumImageFileList[AppSettings.CurrentViewedImageIndex].Replace(@"unlocked\", "").Trim();
                                exportSuccess = AppSettings.ExportImageToPicutresLibrary(filename);
                            }
                            if (AppSettings.showExportStatus == true)
                            {
                                result = MessageBoxResult.None;

                                if (exportSuccess == true)
                                {
                                    if (ExportFullAlbum == true)
                                    {
                                        Dispatcher.BeginInvoke(new Action<string>(ShowStatusMessageBox), "Album was exported to the Pictures Library");
                                    }
                                    else
                                    {
                                        Dispatcher.BeginInvoke(new Action<string>(ShowStatusMessageBox), "Image was exported to the Pictures Library");
                                    }
                                }
                                else
                                {
                                    if (ExportFullAlbum == true)
                                    {
                                        Dispatcher.BeginInvoke(new Action<string>(ShowStatusMessageBox), "Album could not be exported to the Pictures Library");
                                    }
                                    else
                                    {
                                        Dispatcher.BeginInvoke(new Action<string>(ShowStatusMessageBox), "Image could not be exported to the Pictures Library");
                                    }
                                }

                                // Keeps the worker, and so the popup, alive until the status box
                                // is dismissed and result changes from None.
                                while (result == MessageBoxResult.None)
                                {
                                    System.Threading.Thread.SpinWait(10);
                                }
                            }
                        }
                        catch(Exception error)
                        { }

                    }
                }

            }
            catch(Exception error)
            { }
    }

        private void ShowConfirmationMessageBox(string Message)
        {
            if (ExportFullAlbum == true)
            { 
                result = MessageBox.Show(Message, "Export Album", MessageBoxButton.OKCancel);
            }
            else
            {
                result = MessageBox.Show(Message, "Export Image", MessageBoxButton.OKCancel);
            }
        }

        private void ShowStatusMessageBox(string Message)
        {
            if (ExportFullAlbum == true)
            {
                result = MessageBox.Show(Message, "Export Album", MessageBoxButton.OK);
            }
            else
            {
                result = MessageBox.Show(Message, "Export Image", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Closes the hosting popup; the cast expects this control's parent to be a Popup, as
        /// ShowExportDialog creates it.
        /// </summary>
        private void ImageExportBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Popup DialogParent = (Popup)Parent;
            DialogParent.IsOpen = false;
        }
    }
}
