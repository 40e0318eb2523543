/*
 * Holds app-wide album state in static fields, persists album metadata and display flags in
 * isolated storage settings, and manages each album's folder tree in the isolated file store.
 * LoadAppSettings must run first, because it sets the store handle that every folder and file
 * method uses. Unlocking checks a password hash, decrypts the album's thumbnails into the shared
 * "unlocked" working folder and keeps the plaintext password, which later encrypts added images
 * and decrypts stored ones. LockAlbum wipes the working folders and clears that state. Every
 * method catches its own exceptions, so failure shows only as false, null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;

using Microsoft.Phone;
using System.Windows.Media.Imaging;
namespace PicLocker
{
	public static class AppSettings
	{
		/// <summary>
		/// Subfolder name used both inside each album folder and inside the unlocked working
		/// folder.
		/// </summary>
		public const string AlbumThumbnailsFolder = "thumbnails";
		public const string AlbumResizedImagesFolder = "resized";
		/// <summary>
		/// Working folder holding decrypted thumbnails while an album is unlocked; LockAlbum
		/// deletes it.
		/// </summary>
		public const string CurrentlyUnlockedAlbumFolder = "unlocked";
		/// <summary>
		/// Scratch folder for decrypted originals during UpgradeAlbum, deleted when the upgrade
		/// ends.
		/// </summary>
		public const string TempAlbumFolder = "temp";
		/// <summary>
		/// The shorter side of a thumbnail is scaled to this size; the longer side keeps the aspect
		/// ratio.
		/// </summary>
		public const int ThumbnailImageWidth = 100;
		public const int ThumbnailImageHeight = 100;
		/// <summary>
		/// Same rule as the thumbnail size: the shorter side becomes 800 and the longer side scales
		/// with it, so smaller images are enlarged.
		/// </summary>
		public const int ResizedImageWidth = 800;
		public const int ResizedImageHeight = 800;
		public const double MaxZoomInScale = 2;
		/// <summary>
		/// Null until LoadAppSettings runs; the folder and file methods dereference it.
		/// </summary>
		public static IsolatedStorageFile PiclockerIsolatedStorageFile;
		private static IsolatedStorageSettings PiclockerIsolatedStorageSettings;

		/// <summary>
		/// Keyed by Album.Id and persisted under "AlbumList" only when SaveAppSettings runs.
		/// </summary>
		private static Dictionary<string, Album> AlbumList;
		public static bool continuousFullscreenPhotoMode, showExportConfirmation, showExportStatus, showDeleteConfirmation;
		public static Album CurrentlySelectedAlbum, CurrentlyUnlockedAlbum;
		/// <summary>
		/// Plaintext password of the open album, passed to Encryption by
		/// AddImageToCurrentlyUnlockedAlbum and DecryptAlbumImage.
		/// </summary>
		public static string CurrentlyUnlockedAlbumPassword;
		public static List<string> CurrentlyUnlockedAlbumImageFileList;
		/// <summary>
		/// -1 while no album is unlocked, as set by LockAlbum.
		/// </summary>
		public static int CurrentViewedImageIndex;
		public static bool ReturnToMyAlbumsPage, PictureImportCompleted;
		public static Stream PictureLibrarySharedImage;

		/// <summary>
		/// Returns false only if the settings or the store cannot be opened; missing keys fall back
		/// to defaults.
		/// </summary>
		public static bool LoadAppSettings()
		{
			bool result = false;
			try
			{
				PiclockerIsolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;
				try
				{
					// If any of the five keys is missing or has the wrong type, the lookup or cast
					// throws and all five values revert to defaults, even ones read successfully.
					// On first run, for example, "AlbumList" is absent, so the app starts with no
					// albums, fullscreen mode off and all three confirmations on.
					AlbumList = (Dictionary<string, Album>)PiclockerIsolatedStorageSettings["AlbumList"];
					continuousFullscreenPhotoMode = (bool)PiclockerIsolatedStorageSettings["ContinuousFullscreenPhotoMode"];
					showExportConfirmation = (bool)PiclockerIsolatedStorageSettings["ShowExportConfirmation"];
					showExportStatus = (bool)PiclockerIsolatedStorageSettings["ShowExportStatus"];
					showDeleteConfirmation = (bool)PiclockerIsolatedStorageSettings["ShowDeleteConfirmation"];
				}
				catch (Exception ex)
				{
					AlbumList = new Dictionary<string, Album>();
					continuousFullscreenPhotoMode = false;
					showExportConfirmation = true;
					showExportStatus = true;
					showDeleteConfirmation = true;
				}
				PiclockerIsolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Album changes live only in the in-memory dictionary until this writes all five values
		/// and calls Save to flush them.
		/// </summary>
		public static bool SaveAppSettings()
		{
			bool result = false;
			try
			{
				IsolatedStorageSettings.ApplicationSettings["AlbumList"] = AlbumList;
				IsolatedStorageSettings.ApplicationSettings["ContinuousFullscreenPhotoMode"] = continuousFullscreenPhotoMode;
				IsolatedStorageSettings.ApplicationSettings["ShowExportConfirmation"] = showExportConfirmation;
				IsolatedStorageSettings.ApplicationSettings["ShowExportStatus"] = showExportStatus;
				IsolatedStorageSettings.ApplicationSettings["ShowDeleteConfirmation"] = showDeleteConfirmation;
				IsolatedStorageSettings.ApplicationSettings.Save();
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns a fresh list of the stored albums; if AlbumList is still null, the exception is
		/// swallowed and the list comes back empty.
		/// </summary>
		public static List<Album> GetAlbumList()
		{
			List<Album> albumList = new List<Album>();
			try
			{
				foreach (var item in AlbumList)
				{
					albumList.Add(item.Value);
				}
			}
			catch (Exception ex)
			{
			}
			return albumList;
		}

		/// <summary>
		/// PasswordHash holds the output of Encryption.CreatePasswordHash that UnlockAlbum compares
		/// against.
		/// </summary>
		public class Album
		{
			public string Id;
			public string Name;
			public string PasswordHash;
		}

		public static bool AddAlbum(Album album)
		{
			bool result = false;
			try
			{
				// Dictionary.Add throws on a duplicate Id, so a second album with the same Id
				// creates no folders and returns false.
				AlbumList.Add(album.Id, album);
				// CreateFolder wipes any existing folder of that name first. Its results are not
				// checked, so the return value reflects only the dictionary insert.
				CreateFolder("\\" + album.Id);
				CreateFolder("\\" + album.Id + "\\" + AlbumThumbnailsFolder);
				CreateFolder("\\" + album.Id + "\\" + AlbumResizedImagesFolder);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns false for an unknown Id. On success it removes the folder and the entry, then
		/// calls LockAlbum, which clears the unlocked state whichever album was open.
		/// </summary>
		public static bool DeleteAlbum(Album album)
		{
			bool result = false;
			try
			{
				if (AlbumList.ContainsKey(album.Id))
				{
					DeleteFolder("\\" + album.Id);
					AlbumList.Remove(album.Id);
					LockAlbum();
					result = true;
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		public static bool UpdateAlbum(Album album)
		{
			bool result = false;
			try
			{
				// The replacement happens only while some album is unlocked, not necessarily this
				// one. The indexer also inserts the album if its Id is absent.
				if (CurrentlyUnlockedAlbum != null)
				{
					AlbumList[album.Id] = album;
					result = true;
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Converts an old-format album, meaning one whose folder lacks the thumbnail or resized
		/// subfolder. Originals are decrypted into the temp folder, the album folder is recreated
		/// empty, and each image is re-added so it gets the three encrypted versions.
		/// CurrentlyUnlockedAlbum and CurrentlyUnlockedAlbumPassword must already be set, because
		/// AddImageToCurrentlyUnlockedAlbum reads them. Cancelling the prompt returns false.
		/// </summary>
		public static bool UpgradeAlbum(string albumId, string password)
		{
			bool result = false;
			try
			{
				MessageBoxResult messageBoxResult = MessageBox.Show("This album was created by an older version of PicLocker and is not compatible with the current version. Would you like to upgrade it to the new format? Please note that this might take a while!", "Upgrade Album", MessageBoxButton.OKCancel);
				if (messageBoxResult == MessageBoxResult.OK && PiclockerIsolatedStorageFile.DirectoryExists(albumId))
				{
					string[] fileNames;
					fileNames = PiclockerIsolatedStorageFile.GetFileNames("\\" + albumId + "\\*");
					if (fileNames != null)
					{
						CreateFolder("\\" + TempAlbumFolder);
						foreach (string fileName in fileNames)
						{
							try
							{
								// The extension test ignores case and surrounding spaces, so "
								// A.JPG " matches; files of other types are not carried over.
								if (fileName.Trim().ToLower().EndsWith(".jpg") || fileName.Trim().ToLower().EndsWith(".jpeg") || fileName.Trim().ToLower().EndsWith(".png"))
								{
									IsolatedStorageFileStream imageFileStream;
									imageFileStream = PiclockerIsolatedStorageFile.OpenFile("\\" + albumId + "\\" + fileName, FileMode.Open);
									byte[] encryptedImageContent = new byte[imageFileStream.Length];
									imageFileStream.Read(encryptedImageContent, 0, (int)imageFileStream.Length);
									imageFileStream.Close();
									imageFileStream = null;
									byte[] decryptedImageContent = null;
									bool decrypted = Encryption.Decrypt(out decryptedImageContent, ref encryptedImageContent, password);
									encryptedImageContent = null;
									// An image that fails to decrypt is skipped and is lost when
									// the album folder is recreated below.
									if (decrypted)
									{
										IsolatedStorageFileStream tempFilestream;
										tempFilestream = PiclockerIsolatedStorageFile.CreateFile("\\" + TempAlbumFolder + "\\" + fileName);
										tempFilestream.Write(decryptedImageContent, 0, decryptedImageContent.Length);
										decryptedImageContent = null;
										tempFilestream.Close();
										tempFilestream = null;
									}
								}
							}
							catch (Exception ex)
							{
							}
						}
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder);
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder + "\\" + AlbumThumbnailsFolder);
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder + "\\" + AlbumResizedImagesFolder);
						// CreateFolder deletes the existing album folder, so from here on only the
						// copies in the temp folder remain.
						CreateFolder("\\" + albumId);
						CreateFolder("\\" + albumId + "\\" + AlbumThumbnailsFolder);
						CreateFolder("\\" + albumId + "\\" + AlbumResizedImagesFolder);
						string[] tempFiles;
						tempFiles = PiclockerIsolatedStorageFile.GetFileNames(TempAlbumFolder + "\\*");
						if (tempFiles != null)
						{
							foreach (string tempFile in tempFiles)
							{
								try
								{
									IsolatedStorageFileStream tempFileStream;
									tempFileStream = PiclockerIsolatedStorageFile.OpenFile("\\" + TempAlbumFolder + "\\" + tempFile, FileMode.Open);
									// The callee closes this stream itself after reading it; the
									// Close that follows runs on an already closed stream.
									AddImageToCurrentlyUnlockedAlbum(tempFile, tempFileStream);
									tempFileStream.Close();
									tempFileStream = null;
								}
								catch (Exception ex)
								{
								}
							}
						}
						DeleteFolder("\\" + TempAlbumFolder);
					}
					fileNames = null;
					result = true;
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns true only when the album exists and the password's hash equals the stored
		/// non-blank hash. An unknown Id makes the indexer throw, which is caught as false.
		/// </summary>
		public static bool UnlockAlbum(string albumId, string password)
		{
			bool result = false;
			try
			{
				Album album = null;
				album = AlbumList[albumId];
				// An album with an empty Id, Name or hash can never be unlocked.
				if (album != null && album.Id != "" && album.Name != "" && album.PasswordHash != "")
				{
					string passwordHash = "";
					Encryption.CreatePasswordHash(password, out passwordHash);
					if (passwordHash.Trim() != "" && album.PasswordHash.Trim() != "" && passwordHash == album.PasswordHash)
					{
						// Recreating the working folders discards decrypted files left from any
						// previously unlocked album.
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder);
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder + "\\" + AlbumThumbnailsFolder);
						CreateFolder("\\" + CurrentlyUnlockedAlbumFolder + "\\" + AlbumResizedImagesFolder);
						//is this album in an old format?
						try
						{
							if (PiclockerIsolatedStorageFile.DirectoryExists(album.Id))
							{
								// A missing subfolder marks the pre-upgrade layout; the password
								// has already been verified here.
								if (!PiclockerIsolatedStorageFile.DirectoryExists("\\" + album.Id + "\\" + AlbumThumbnailsFolder) || !PiclockerIsolatedStorageFile.DirectoryExists("\\" + album.Id + "\\" + AlbumResizedImagesFolder))
								{
									CurrentlyUnlockedAlbum = album;
									CurrentlyUnlockedAlbumPassword = password;
									UpgradeAlbum(album.Id, password);
								}
								// load thumbnails (let's start with them, so we don't need to wait to see the content
								string[] encryptedFiles = PiclockerIsolatedStorageFile.GetFileNames(album.Id + "\\" + AlbumThumbnailsFolder + "\\*");
								// Only thumbnails are decrypted at unlock time; resized and
								// original images stay encrypted and are decrypted on demand
								// through DecryptAlbumImage.
								if (encryptedFiles != null)
								{
									foreach (string encryptedFile in encryptedFiles)
									{
										try
										{
											string thumbnailFile = album.Id + "\\" + AlbumThumbnailsFolder + "\\" + encryptedFile;
											IsolatedStorageFileStream imageFileStream = PiclockerIsolatedStorageFile.OpenFile(thumbnailFile, FileMode.Open);
											byte[] encryptedImageContent = new byte[imageFileStream.Length];
											imageFileStream.Read(encryptedImageContent, 0, (int)imageFileStream.Length);
											byte[] decryptedImageContent = null;
											bool decrypted = Encryption.Decrypt(out decryptedImageContent, ref encryptedImageContent, password);
											encryptedImageContent = null;
											if (decrypted)
											{
												IsolatedStorageFileStream filestream = PiclockerIsolatedStorageFile.CreateFile(CurrentlyUnlockedAlbumFolder + "\\" + AlbumThumbnailsFolder + "\\" + encryptedFile);
												filestream.Write(decryptedImageContent, 0, decryptedImageContent.Length);
												filestream.Close();
												filestream = null;
											}
											decryptedImageContent = null;
											imageFileStream.Close();
										}
										catch (Exception ex)
										{
										}
									}
								}
								encryptedFiles = null;
							}
						}
						catch (Exception ex)
						{
						}
						// The album counts as unlocked even if the upgrade or thumbnail decryption
						// above failed, because the password matched.
						CurrentlyUnlockedAlbum = album;
						CurrentlyUnlockedAlbumPassword = password;
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Deleting the temp and unlocked folders removes every decrypted copy kept in the store.
		/// The inner catch lets the state reset still run if deletion throws.
		/// </summary>
		public static bool LockAlbum()
		{
			bool result = false;
			try
			{
				try
				{
					DeleteFolder("\\" + TempAlbumFolder);
					DeleteFolder("\\" + CurrentlyUnlockedAlbumFolder);
				}
				catch (Exception ex)
				{
				}
				CurrentlySelectedAlbum = null;
				CurrentlyUnlockedAlbum = null;
				CurrentlyUnlockedAlbumImageFileList = null;
				CurrentViewedImageIndex = -1;
				// The password is emptied rather than nulled.
				CurrentlyUnlockedAlbumPassword = "";
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Writes three encrypted files under the album folder (thumbnail, resized copy and
		/// original) plus a plain thumbnail in the unlocked folder. The stream must be a seekable
		/// JPEG, because it is decoded and rewound twice, and this method closes it. A failed
		/// encryption skips that copy silently, and the result is still true.
		/// </summary>
		public static bool AddImageToCurrentlyUnlockedAlbum(string imageFileName, Stream imageFileStream)
		{
			bool result = false;
			try
			{
				if (imageFileStream != null && PiclockerIsolatedStorageFile.DirectoryExists(AppSettings.CurrentlyUnlockedAlbumFolder) && CurrentlyUnlockedAlbum != null)
				{
					// create a thumbnail
					WriteableBitmap jpegImage = PictureDecoder.DecodeJpeg(imageFileStream);
					IsolatedStorageFileStream thumbnailFilestream = PiclockerIsolatedStorageFile.CreateFile("\\" + CurrentlyUnlockedAlbumFolder + "\\" + AppSettings.AlbumThumbnailsFolder + "\\" + imageFileName);
					double w = jpegImage.PixelWidth;
					double h = jpegImage.PixelHeight;
					const double wDesired = AppSettings.ThumbnailImageWidth;
					const double hDesired = AppSettings.ThumbnailImageHeight;
					// Scales the shorter side to 100. A 3000x2000 image gives w = 100/2000*3000 =
					// 150 and h = 100, so 150x100; a 600x900 image gives 100x150.
					if (w >= h)
					{
						w = hDesired / h * w;
						h = hDesired;
					}
					else
					{
						h = wDesired / w * h;
						w = wDesired;
					}
					// Writes the plain thumbnail into the unlocked folder so it can be shown
					// without decrypting, then reads it back for encryption.
					jpegImage.SaveJpeg(thumbnailFilestream, (int)w, (int)h, 0, 100);
					jpegImage = null;
					// SaveJpeg leaves the position at the end of the stream, and reading from
					// there would yield nothing.
					thumbnailFilestream.Position = 0;
					byte[] thumbnailImageContentUnEncrypted = new byte[thumbnailFilestream.Length];
					thumbnailFilestream.Read(thumbnailImageContentUnEncrypted, 0, (int)thumbnailFilestream.Length);
					thumbnailFilestream.Close();
					thumbnailFilestream = null;
					byte[] welvoTixEncryptedFileContent = null;
					bool encrypted = Encryption.Encrypt(ref thumbnailImageContentUnEncrypted, out welvoTixEncryptedFileContent, CurrentlyUnlockedAlbumPassword);
					if (encrypted)
					{
						thumbnailFilestream = PiclockerIsolatedStorageFile.CreateFile("\\" + CurrentlyUnlockedAlbum.Id + "\\" + AppSettings.AlbumThumbnailsFolder + "\\" + imageFileName);
						thumbnailFilestream.Write(welvoTixEncryptedFileContent, 0, welvoTixEncryptedFileContent.Length);
						thumbnailFilestream.Close();
						thumbnailFilestream = null;
					}
					welvoTixEncryptedFileContent = null;

					// create a resized version
					imageFileStream.Position = 0;
					WriteableBitmap jpegImage2 = PictureDecoder.DecodeJpeg(imageFileStream);
					MemoryStream resizedImageMemoryStream = new MemoryStream();
					double w2 = jpegImage2.PixelWidth;
					double h2 = jpegImage2.PixelHeight;
					const double wDesired2 = AppSettings.ResizedImageWidth;
					const double hDesired2 = AppSettings.ResizedImageHeight;
					// A 4000x3000 image gives w2 = 800/3000*4000 = 1066.67, truncated to 1066, and
					// h2 = 800. A 400x300 image is enlarged to the same size.
					if (w2 >= h2)
					{
						w2 = hDesired2 / h2 * w2;
						h2 = hDesired2;
					}
					else
					{
						h2 = wDesired2 / w2 * h2;
						w2 = wDesired2;
					}
					jpegImage2.SaveJpeg(resizedImageMemoryStream, (int)w2, (int)h2, 0, 100);
					jpegImage2 = null;
					resizedImageMemoryStream.Position = 0;
					byte[] resizedImageContentUnEncrypted = new byte[resizedImageMemoryStream.Length];
					resizedImageMemoryStream.Read(resizedImageContentUnEncrypted, 0, (int)resizedImageMemoryStream.Length);
					resizedImageMemoryStream.Close();
					resizedImageMemoryStream = null;
					byte[] resizedImageWelvoTixEncryptedFileContent = null;
					bool resizedImageEncrypted = Encryption.Encrypt(ref resizedImageContentUnEncrypted, out resizedImageWelvoTixEncryptedFileContent, CurrentlyUnlockedAlbumPassword);
					resizedImageContentUnEncrypted = null;
					if (resizedImageEncrypted)
					{
						IsolatedStorageFileStream resizedImageFilestream = PiclockerIsolatedStorageFile.CreateFile("\\" + CurrentlyUnlockedAlbum.Id + "\\" + AppSettings.AlbumResizedImagesFolder + "\\" + imageFileName);
						resizedImageFilestream.Write(resizedImageWelvoTixEncryptedFileContent, 0, resizedImageWelvoTixEncryptedFileContent.Length);
						resizedImageWelvoTixEncryptedFileContent = null;
						resizedImageFilestream.Close();
						resizedImageFilestream = null;
					}

					// create an encrypted version of the original
					imageFileStream.Position = 0;
					byte[] originalImageContentUnEncrypted = new byte[imageFileStream.Length];
					imageFileStream.Read(originalImageContentUnEncrypted, 0, (int)imageFileStream.Length);
					imageFileStream.Close();
					imageFileStream = null;
					byte[] originalImageWelvoTixEncryptedFileContent = null;
					bool originalImageEncrypted = Encryption.Encrypt(ref originalImageContentUnEncrypted, out originalImageWelvoTixEncryptedFileContent, CurrentlyUnlockedAlbumPassword);
					originalImageContentUnEncrypted = null;
					if (originalImageEncrypted)
					{
						// Originals sit directly in the album folder, which is what
						// ExportAlbumToPicturesLibrary lists.
						IsolatedStorageFileStream originalImageFilestream = PiclockerIsolatedStorageFile.CreateFile("\\" + CurrentlyUnlockedAlbum.Id + "\\" + imageFileName);
						originalImageFilestream.Write(originalImageWelvoTixEncryptedFileContent, 0, originalImageWelvoTixEncryptedFileContent.Length);
						originalImageWelvoTixEncryptedFileContent = null;
						originalImageFilestream.Close();
						originalImageFilestream = null;
					}

					result = true;
				}
			}
			catch (Exception ex)
			{
			}
			return result;
		}

		/// <summary>
		/// Removes all six possible copies of the image. Each path has its own try, so a missing or
		/// locked file does not stop the rest. With no album unlocked, the first three throw and
		/// are skipped, while the unlocked-folder copies are still removed.
		/// </summary>
		public static void DeleteImageFromCurrentlyUnlockedAlbum(string imageFileName)
		{
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbum.Id + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbum.Id + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbum.Id + "\\" + AlbumThumbnailsFolder + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbum.Id + "\\" + AlbumThumbnailsFolder + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbum.Id + "\\" + AlbumResizedImagesFolder + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbum.Id + "\\" + AlbumResizedImagesFolder + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbumFolder + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbumFolder + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbumFolder + "\\" + AlbumThumbnailsFolder + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbumFolder + "\\" + AlbumThumbnailsFolder + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
			try
			{
				if (PiclockerIsolatedStorageFile.FileExists(CurrentlyUnlockedAlbumFolder + "\\" + AlbumResizedImagesFolder + "\\" + imageFileName))
				{
					PiclockerIsolatedStorageFile.DeleteFile(CurrentlyUnlockedAlbumFolder + "\\" + AlbumResizedImagesFolder + "\\" + imageFileName);
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Takes a store-relative path that includes the album folder. It returns null if the file
		/// cannot be read. Decrypt's bool result is not checked, so whatever Decrypt placed in its
		/// out argument is returned.
		/// </summary>
		public static byte[] DecryptAlbumImage(string imageFile)
		{
			byte[] decryptedImageContent = null;
			try
			{
				IsolatedStorageFileStream imageFileStream = PiclockerIsolatedStorageFile.OpenFile(imageFile, FileMode.Open);
				byte[] encryptedImageContent = new byte[imageFileStream.Length];
				imageFileStream.Read(encryptedImageContent, 0, (int)imageFileStream.Length);
				imageFileStream.Close();
				Encryption.Decrypt(out decryptedImageContent, ref encryptedImageContent, CurrentlyUnlockedAlbumPassword);
			}
			catch (Exception ex)
			{
				decryptedImageContent = null;
			}
			return decryptedImageContent;
		}

		public static bool ExportAlbumToPicturesLibrary()
		{
			bool result = false;
			try
			{
				if (PiclockerIsolatedStorageFile.DirectoryExists(CurrentlyUnlockedAlbumFolder))
				{
					string[] encryptedFiles;
					// GetFileNames returns only files, so just the originals are exported, not the
					// thumbnails or resized copies.
					encryptedFiles = PiclockerIsolatedStorageFile.GetFileNames("\\" + CurrentlyUnlockedAlbum.Id + "\\*");
					if (encryptedFiles != null)
					{
						bool exported = true;
						MediaLibrary mediaLIbrary = new MediaLibrary();
						foreach (string encryptedFile in encryptedFiles)
						{
							try
							{
								// The results are combined with AND, so one failure makes the
								// whole result false while the remaining images are still
								// exported. For example, true, false, true gives false. An empty
								// album returns true.
								exported &= ExportImageToPicutresLibrary(encryptedFile);
							}
							catch (Exception ex)
							{
							}
						}
						mediaLIbrary.Dispose();
						result = exported;
					}
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The picture is saved under the image's file name.
		/// </summary>
		public static bool ExportImageToPicutresLibrary(string imageFileName)
		{
			bool result = false;
			try
			{
				byte[] decryptedImageContent = DecryptAlbumImage("\\" + CurrentlyUnlockedAlbum.Id + "\\" + imageFileName);
				if (decryptedImageContent != null)
				{
					MediaLibrary mediaLIbrary = new MediaLibrary();
					mediaLIbrary.SavePicture(imageFileName, decryptedImageContent);
					decryptedImageContent = null;
					mediaLIbrary.Dispose();
					mediaLIbrary = null;
					result = true;
				}
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// An existing folder is deleted with its contents first, so the caller always gets an
		/// empty folder; UnlockAlbum and UpgradeAlbum rely on this to clear old data.
		/// </summary>
		public static bool CreateFolder(string folder)
		{
			bool result = false;
			try
			{
				if (PiclockerIsolatedStorageFile.DirectoryExists(folder))
				{
					DeleteFolder(folder);
				}
				PiclockerIsolatedStorageFile.CreateDirectory(folder);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Removes the folder's files and each subfolder's files, then the folders themselves,
		/// going two levels deep. A subfolder that has its own subfolders makes DeleteDirectory
		/// throw, and the method returns false partway through. A folder that does not exist counts
		/// as success.
		/// </summary>
		public static bool DeleteFolder(string folder)
		{
			bool result = false;
			try
			{
				if (PiclockerIsolatedStorageFile.DirectoryExists(folder))
				{
					string[] fileNames;
					fileNames = PiclockerIsolatedStorageFile.GetFileNames(folder + "\\*");
					if (fileNames != null)
					{
						foreach (string fileName in fileNames)
						{
							PiclockerIsolatedStorageFile.DeleteFile(folder + "\\" + fileName);
						}
						fileNames = null;
					}
					string[] directoryNames;
					directoryNames = PiclockerIsolatedStorageFile.GetDirectoryNames(folder + "\\*");
					if (directoryNames != null)
					{
						foreach (string directoryName in directoryNames)
						{
							fileNames = PiclockerIsolatedStorageFile.GetFileNames(folder + "\\" + directoryName + "\\*");
							if (fileNames != null)
							{
								foreach (string fileName in fileNames)
								{
									PiclockerIsolatedStorageFile.DeleteFile(folder + "\\" + directoryName + "\\" + fileName);
								}
								fileNames = null;
							}
							PiclockerIsolatedStorageFile.DeleteDirectory(folder + "\\" + directoryName);
						}
						directoryNames = null;
					}
					PiclockerIsolatedStorageFile.DeleteDirectory(folder);
				}
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Walks the file names at the store root and in each top-level folder, without going
		/// deeper; any exception is swallowed.
		/// </summary>
		public static void OutputFileList(string message)
		{
			try
			{
				string[] fileNames;
				fileNames = PiclockerIsolatedStorageFile.GetFileNames("*");
				foreach (string fileName in fileNames)
				{
				}
				string[] directoryNames;
				directoryNames = PiclockerIsolatedStorageFile.GetDirectoryNames();
				foreach (string directoryName in directoryNames)
				{
					string[] directoryFileNames;
					directoryFileNames = PiclockerIsolatedStorageFile.GetFileNames((directoryName + "\\*"));
					foreach (string directoryFileName in directoryFileNames)
					{
					}
				}
			}
			catch (Exception ex)
			{
			}
		}
	}
}
