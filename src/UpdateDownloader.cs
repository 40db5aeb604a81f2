using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.PackageInformation;
using Torlalor.UpdateManager.Utilities;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.ServicesCommon;
using Torlalor.UpdateManager.FCL_Wrappers;
using Torlalor.UpdateManager;

namespace Torlalor.UpdateManager.UpdateProcess {
	#region UpdateDownloader Class
	/// <summary>
	/// Class that provides the ability to download updates
	/// </summary>
	internal class UpdateDownloader : EventPublisher<UpdateDownloader.EventName>, IUpdateDownloader, IDisposable {
	#region Constants
		/// <summary>
		/// Number of previous download rates that should be taken into account to compute the current download rate.
		/// </summary>
		internal const int NumRatesToWeigh = 10;
	#endregion
	#region Private Member Variables
		/// <summary>
		/// Update to be downloaded
		/// </summary>
		protected Update _update;

		/// <summary>
		/// Number of bytes that have been downloaded so far.
		/// </summary>
		protected long _bytesDownloaded;

		/// <summary>
		/// Thread that is doing the actual downloading
		/// </summary>
		protected Thread _downloadThread;

		/// <summary>
		/// Flag that indicates if the downloder is currently downloading.
		/// </summary>
		/// <remarks>This flag must be reset when the download finishes 
		/// (that is reset on all paths that lead to either the Ready, or Error events)</remarks>
		protected bool _downloading;

		/// <summary>
		/// Flag that indicates if the downloader has been paused
		/// </summary>
		protected bool _paused;
		/// <summary>
		/// Indicates whether the download is paused due to hibernate or standby
		/// </summary>
		protected bool _pausedBySystemStandby;
		/// <summary>
		/// Indicates whether or not to automatically restart a download if it was paused because of hibernate or standby
		/// </summary>
		protected bool _autoresume;

		/// <summary>
		/// Last time the download rate was updated, or null if the download hasn't started yet.
		/// </summary>
		protected DateTime? _previousRateUpdateTime;

		/// <summary>
		/// Number of bytes that have been downloaded since the last time the download rate was updated.
		/// </summary>
		protected long _bytesDownloadedSinceLastRateUpdate;

		/// <summary>
		/// Queue that stores the last few download rates.  This is used so that we can take the average
		/// of the last few rates so that small fluctuations in rates don't cause
		/// the download rate to change.
		/// </summary>
		protected Queue<double> _rates;

		/// <summary>
		/// ManualResetEvent used to determine if we should wait before downloading more.
		/// Set if the download is not paused, reset if it is paused.
		/// </summary>
		protected ManualResetEvent _pauseWaitEvent;
	#endregion

	#region Constructors and Desctructors
		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateDownloader"/> class.
		/// </summary>
		/// <param name="update">Update.</param>
		#region Code
		public UpdateDownloader(Update update) {
			#region Save Arguments
			_update = update;
			#endregion

			#region Initialize Thread Information
			_bytesDownloaded = 0;
			_downloadThread = null;
			_downloading = false;
			_paused = false;
			_pausedBySystemStandby = false;
			_autoresume = false;
			#endregion

			#region Initialize Rate Information
			_previousRateUpdateTime = null;
			_bytesDownloadedSinceLastRateUpdate = 0;
			// The capacity matches the maximum number of rate samples kept.
			_rates = new Queue<double>(NumRatesToWeigh);
			#endregion

			#region Initialize ManualResetEvent
			// The event starts signaled, which means not paused.
			_pauseWaitEvent = new ManualResetEvent(true);
			#endregion
		}

		#endregion

	#endregion
	#region Public Properties
		/// <summary>
		/// Gets the update being downloaded.
		/// </summary>
		/// <value>The update that this UpdateDownloader is attempting to download.</value>
		#region Code

		public Update Update {
			get {
				return _update;
			}
		}

		#endregion

	#endregion
	#region Public Events
		/// <summary>
		/// Occurs when the download begins.
		/// </summary>
		#region Code

		public event EventHandler<UpdateEventArgs> Downloading {
			add {
				AddEventSubscriber(EventName.Downloading, value);
			}
			remove {
				RemoveEventSubscriber(EventName.Downloading, value);
			}
		}

		#endregion

		/// <summary>
		/// Occurs when the download progress changes.
		/// </summary>
		#region Code

		public event EventHandler<UpdateDownloadProgressUpdatedEventArgs> DownloadProgressUpdated {
			add {
				AddEventSubscriber(EventName.DownloadProgressUpdated, value);
			}
			remove {
				RemoveEventSubscriber(EventName.DownloadProgressUpdated, value);
			}
		}

		#endregion

		/// <summary>
		/// Occurs when the download rate has changed.
		/// </summary>

		public event EventHandler<UpdateDownloadRateUpdatedEventArgs> DownloadRateUpdated {
			add {
				AddEventSubscriber(EventName.DownloadRateUpdated, value);
			}
			remove {
				RemoveEventSubscriber(EventName.DownloadRateUpdated, value);
			}
		}

		/// <summary>
		/// Occurs when the downloader enters the Paused state
		/// </summary>
		#region Code

		public event EventHandler<UpdateEventArgs> DownloadPaused {
			add {
				AddEventSubscriber(EventName.DownloadPaused, value);
			}
			remove {
				RemoveEventSubscriber(EventName.DownloadPaused, value);
			}
		}

		#endregion

		/// <summary>
		/// Occurs when the download resumes after being paused.
		/// </summary>
		#region Code

		public event EventHandler<UpdateEventArgs> DownloadResumed {
			add {
				AddEventSubscriber(EventName.DownloadResumed, value);
			}
			remove {
				RemoveEventSubscriber(EventName.DownloadResumed, value);
			}
		}

		#endregion

		/// <summary>
		/// Indicates whether the download was successfully or not downloaded.
		/// </summary>
		#region Code

		public event EventHandler<UpdateStatusEventArgs> Downloaded {
			add {
				AddEventSubscriber(EventName.Downloaded, value);
			}
			remove {
				RemoveEventSubscriber(EventName.Downloaded, value);
			}
		}

		#endregion

		/// <summary>
		/// Indicates that an error occurred attempting to download this update.
		/// </summary>
		#region Code

		public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred {
			add {
				AddEventSubscriber(EventName.ErrorOccurred, value);
			}
			remove {
				RemoveEventSubscriber(EventName.ErrorOccurred, value);
			}
		}

		#endregion

		/// <summary>
		/// Indicates that a download size has been calculated
		/// </summary>
		#region Code

		public event EventHandler<DownloadSizeCalculatedEventArgs> DownloadSizeCalculated {
			add {
				AddEventSubscriber(EventName.DownloadSizeCalculated, value);
			}
			remove {
				RemoveEventSubscriber(EventName.DownloadSizeCalculated, value);
			}
		}

		#endregion

	#endregion
	#region Public Methods
		/// <summary>
		/// Starts to download the associated Update.
		/// </summary>
		/// <param name="paused">Indicates whether to start the download in the paused state.</param>
		#region Code
		public void StartDownload(bool paused) {

			if(_downloading) {
				throw new InvalidOperationException("Download is already in progress.");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Beginning Download: ") + _update.Name);
			// The flag is set on the calling thread before the thread starts, so a second
			// StartDownload right after this one throws.
			_downloading = true;
			_downloadThread = new Thread(new ParameterizedThreadStart(Download));
			_downloadThread.Name = "Torlalor Update Manager: Download: " + _update.Name;
			_downloadThread.IsBackground = true;
			// A background thread does not keep the process alive.
			_downloadThread.Priority = ThreadPriority.BelowNormal;
			_downloadThread.Start(paused);
		}

		#endregion

		/// <summary>
		/// Pauses the download.
		/// </summary>
		#region Code

		public virtual void Pause() {
			if(_paused) {
				throw new InvalidOperationException("This downloader is already paused.");
			}

			// The event is reset before the flag is set, so a thread that sees _paused will also
			// block on its next WaitOne.
			_pauseWaitEvent.Reset();
			_paused = true;
			FireEvent(EventName.DownloadPaused, new UpdateEventArgs(_update));
		}

		#endregion

		/// <summary>
		/// Resumes the download.
		/// </summary>
		#region Code

		public virtual void Resume() {
			if (!_paused) {
				throw new InvalidOperationException("This downloader is not currently paused.");
			}

			// The flag is cleared before the event is set. The waiting thread is released only
			// once _paused reads false, so the copy loop does not break out again at once.
			FireEvent(EventName.DownloadResumed, new UpdateEventArgs(_update));
			_paused = false;
			_pauseWaitEvent.Set();
		}

		#endregion

		/// <summary>
		/// Cancels the download.
		/// </summary>
		#region Code

		public void Cancel() {
			if (_downloadThread != null) {
				// Join waits until the thread has stopped writing, so the files below are not
				// deleted while still in use.
				_downloadThread.Abort();
				_downloadThread.Join();
			}

			try {
				//Remove all the downloaded files
				IFileInfo fileInfo;
				foreach (FileInformation file in _update.Files) {
					string localFile = Path.Combine(_update.LocalDirectory, file.FileName);
					// Only files that resolve inside LocalDirectory are deleted.
					if (!IsInsideDirectory(_update.LocalDirectory, localFile)) {
						continue;
					}
					fileInfo = GetFileInfo(localFile);
					if (fileInfo.Exists) {
						DeleteFile(fileInfo.FullName);
					}
				}

				//Remove the local directory as well if it's not the download folder.
				IDirectoryInfo directoryInfo = GetDirectoryInfo(_update.LocalDirectory);
				// The shared download folder itself is never removed, only a per-update directory.
				if (!Object.Equals(directoryInfo.FullName, UpdateManagerConstants.DownloadDirectory)) {
					if (directoryInfo.Exists) {
						DeleteDirectory(directoryInfo.FullName);
					}
				}
			} catch (Exception e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to delete the files while canceling the download of update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
				throw new ErrorException(DownloadManagerErrors.APPLICATION_UNKNOWN_ERROR, e);
			} finally {
				// The flag is cleared even when deletion fails, so StartDownload can be called
				// again.
				_downloading = false;
			}
		}

		#endregion

	#endregion
	#region Protected Methods
		/// <summary>
		/// Gets the file information for the given file.
		/// </summary>
		/// <param name="filename">The file to get the file information for.</param>
		/// <returns>A IFileInfo object containing information about the given file.</returns>
		#region Code

		protected virtual IFileInfo GetFileInfo(string filename) {
			return new FileInfoWrapper(filename);
		}

		#endregion

		/// <summary>
		/// Gets the drive information for the given path.
		/// </summary>
		/// <param name="path">The path to get the drive information for.</param>
		/// <returns>A IDriveInfo object containing information about the drive for the given path.</returns>
		#region Code

		protected virtual IDriveInfo GetDriveInfo(string path) {
			return new DriveInfoWrapper(path);
		}

		#endregion

		/// <summary>
		/// Gets the directory information for the given path.
		/// </summary>
		/// <param name="path">The path to get the directory information for.</param>
		/// <returns>A IDirectoryInfo object containing information about the given directory.</returns>
		#region Code

		protected virtual IDirectoryInfo GetDirectoryInfo(string path) {
			return new DirectoryInfoWrapper(path);
		}

		#endregion


		/// <summary>
		/// Gets a new communication provider which is used to communicate over the network.
		/// </summary>
		/// <returns>A ICommunicationProvider object which can be used to communicate over the network.</returns>
		#region Code

		protected virtual ICommunicationProvider GetCommunicationProvider() {
			return new CommunicationProvider();
		}

		#endregion

		/// <summary>
		/// Gets a stream opened for the specified file.
		/// </summary>
		/// <param name="filename">The file to open a stream for.</param>
		/// <param name="fileMode">The mode to use to open the file.
		/// This must be one of the values specified by the System.IO.FileMode enumeration.
		/// </param>
		/// <param name="fileAccess">The access mode to use to open the file.
		/// This must be one of the values specified by the System.IO.FileAccess enumeration.
		/// </param>
		/// <param name="fileShare">The sharing permissions to use to open the file.
		/// This must be one of the values specified by the System.IO.FileShare enumeration.
		/// </param>
		/// <returns>A Stream object which can be used to read the given file.</returns>
		#region Code

		protected virtual System.IO.Stream GetFileStream(string filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare) {
			return new System.IO.FileStream(filename, fileMode, fileAccess, fileShare);
		}

		#endregion

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="destinationFilename">The file to delete.</param>
		#region Code

		protected virtual void DeleteFile(string destinationFilename) {

			File.Delete(destinationFilename);
		}

		#endregion

		/// <summary>
		/// Deletes the given directory.
		/// </summary>
		/// <param name="directoryName">The directory to delete.</param>
		#region Code

		protected virtual void DeleteDirectory(string directoryName) {
			Directory.Delete(directoryName);
		}

		#endregion

		/// <summary>
		/// Cleans up any resources used by this class.
		/// </summary>
		/// <remarks>This kills the download thread (if it's still running) and invokes the base class's Cleanup() method.</remarks>
		#region Code

		protected override void Cleanup() {
			base.Cleanup();

			if (_downloadThread != null) {
				// Unlike Cancel, this does not wait for the thread to end.
				_downloadThread.Abort();
				_downloadThread = null;
			}
		}

		#endregion

		/// <summary>
		/// Does the actual work of downloading an update
		/// </summary>
		/// <param name="args">A bool indicating whether to start the download in the paused state.</param>
		#region Code

		protected virtual void Download(object args) {
			// The argument is the bool boxed by StartDownload.
			bool paused = (bool)args;

			_downloading = true;
			FireEvent(EventName.Downloading, new UpdateEventArgs(_update));

			#region Compute how many bytes were already downloaded, also compute the update size
			bool errorOccurred = false;
			try {
				_bytesDownloaded = ComputeBytesAlreadyDownloaded(_update);
				// The first size event carries the bytes already on disk, so listeners start
				// counting from there.
				FireEvent(EventName.DownloadSizeCalculated, new DownloadSizeCalculatedEventArgs(_bytesDownloaded, 0));
			} catch (System.Security.SecurityException e) {
				UpdateProcessManager.Logger.TryLog(this, e);
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to compute total size of update due to insufficient permissions."));
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, (int)DownloadManagerErrors.APPLICATION_UNKNOWN_ERROR));
				errorOccurred = true;
			} catch (System.UnauthorizedAccessException e) {
				UpdateProcessManager.Logger.TryLog(this, e);
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to compute total size of update due to insufficient permissions."));
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, (int)DownloadManagerErrors.DM_NOT_ENOUGH_RIGHT));
				errorOccurred = true;
			} catch (System.IO.IOException e) {
				UpdateProcessManager.Logger.TryLog(this, e);
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to compute total size of update.  IO Exception occurred."));
				errorOccurred = true;
			} catch (Exception e) {
				UpdateProcessManager.Logger.TryLog(this, e);
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to compute total size of update.  IO Exception occurred."));
				errorOccurred = true;
			}
			#endregion

			#region Check if there's enough disk space
			if (!errorOccurred) {
				try {
					IDriveInfo dInfo = GetDriveInfo(UpdateManagerConstants.DownloadDirectory);
					// Only the bytes still missing must fit, e.g. a 100 MB update with 40 MB on
					// disk needs 60 MB free.
					if (dInfo.AvailableFreeSpace < _update.Size - _bytesDownloaded) {
						FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, (int)DownloadManagerErrors.DM_DRIVESPACE));
						errorOccurred = true;
					}
				} catch (System.IO.IOException e) {
					UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Unable to compute total size of update.  IO Exception occurred."));
					UpdateProcessManager.Logger.TryLog(this, e);
					FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, (int)DownloadManagerErrors.DM_INVALID_PARAM));
					errorOccurred = true;
				}
			}
			#endregion

			#region Clean Up Directories (if necessary)
			if (!errorOccurred) {
				try {
					InitializeDownloadDirectories(_update);
				} catch (ErrorException e) {
					FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, e.ErrorNumber));
					errorOccurred = true;
				}
			}
			if (!errorOccurred) {
				// The requested paused state is applied only after setup succeeds. A reset event
				// makes the first WaitOne in DownloadFiles block until Resume.
				_paused = paused;
				if(paused) {
					_pauseWaitEvent.Reset();
				} else {
					_pauseWaitEvent.Set();
				}
			
				// This opens the first rate window at the moment copying begins.
				_previousRateUpdateTime = DateTime.Now;

				DownloadFiles();
			}
			#endregion

			// Reached on every path that does not throw out of the thread, including the early
			// error paths.
			_downloading = false;
		}

		#endregion

		/// <summary>
		/// Does the actual work of downloading each file
		/// </summary>
		#region Code

		protected virtual void DownloadFiles() {
			try {
				#region Download each file
				for (int i = 0; i < _update.Files.Count; i++) {
					// This blocks while paused, so a paused download does not start its next file.
					_pauseWaitEvent.WaitOne();
					string destinationFilename = Path.Combine(_update.LocalDirectory, _update.Files[i].FileName);
					// A file name that resolves outside LocalDirectory stops the whole update. The
					// ErrorException is caught below and reported as DM_INVALID_PARAM.
					if (!IsInsideDirectory(_update.LocalDirectory, destinationFilename)) {
						UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("File name is outside the update directory: ") + _update.Files[i].FileName);
						throw new ErrorException(DownloadManagerErrors.DM_INVALID_PARAM);
					}
					//A file that failed has been reported: the update is not downloaded any further.
					if (!DownloadFile(_update.Files[i].Location, destinationFilename, _update.Files[i].Size)) {
						return;
					}
				}
				#endregion

				#region Validate Downloaded Files
				int[] fileStatus = ValidateDownload(_update);

				// ValidateDownload returns a single 0 only when every file passed. Any failure
				// returns one status per file.
				if (fileStatus.Length == 1 && fileStatus[0] == 0) {
					FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, true, 0));
				} else {
					//Get the error code.
					int errorCode = fileStatus[_update.Files.IndexOf(_update.PrimaryFile)];

					//If the primary file has no error, find the first file with an error
					//(We cannot guarantee that the OS will list the files with the primary file first)
					if (errorCode == 0) {
						foreach (int fileCode in fileStatus) {
							if (fileCode != 0) {
								errorCode = fileCode;
								break;
							}
						}
					}

					FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, errorCode));
				}
				#endregion


			} catch (System.Threading.ThreadAbortException) {
				//If the thread is being killed, let it die and don't wrap up the computation.
				throw;
			} catch (System.Exception e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("An unexpected error occurred while downloading ") + _update.Name + ".");
				UpdateProcessManager.Logger.TryLog(this, e);
				ErrorException ee = e as ErrorException;
				int errorNumber;
				if (ee != null) {
					// DM_SERVERERROR is reported as DM_SERVER_MAINTENANCE and raises no
					// ErrorOccurred. Other ErrorExceptions raise both events.
					if (ee.ErrorNumber == (int)DownloadManagerErrors.DM_SERVERERROR) {
						errorNumber = (int)DownloadManagerErrors.DM_SERVER_MAINTENANCE;
					}
					else {
						FireEvent(EventName.ErrorOccurred, new ErrorOccurredEventArgs(ee));
						errorNumber = ee.ErrorNumber;
					}
				}
				else {
					errorNumber = (int)DownloadManagerErrors.APPLICATION_UNKNOWN_ERROR;
				}
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, errorNumber));
			}
		}

		#endregion

		/// <summary>
		/// Downloads the given file.
		/// </summary>
		/// <param name="url">Url from which to download the file</param>
		/// <param name="destinationFilename">Location to save the file in (local, relative path)</param>
		/// <param name="fileSize">Size of the file to download.</param>
		/// <returns>False when the file failed; the failure has been reported with the Downloaded event.</returns>
		#region Code

		protected virtual bool DownloadFile(string url, string destinationFilename, long fileSize) {
			if (url == null) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Source file is null."));
				throw new System.ArgumentNullException("url");
			}
			if (destinationFilename == null) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Destination file is null."));
				throw new System.ArgumentNullException("destinationFilename");
			}
			if (fileSize <= 0) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Source file is zero bytes."));
				throw new System.ArgumentOutOfRangeException("fileSize");
			}

			try {
				// A stale file is removed and the total is counted again, so progress no longer
				// includes the discarded bytes.
				if (CheckExistingFileInfo(url, destinationFilename, fileSize)) {
					DeleteFile(destinationFilename);
					_bytesDownloaded = ComputeBytesAlreadyDownloaded(_update);
				}

				PerformDownload(url, destinationFilename, fileSize);

			} catch (System.IO.IOException e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Error occurred while copying file for update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, (int)DownloadManagerErrors.DM_DOWNLOADERROR));
				return false;
			} catch (Torlalor.UpdateManager.Errors.WebErrorException e) {
				ErrorException ee = e as ErrorException;
				int errorNum;
				if (ee != null) {
					FireEvent(EventName.ErrorOccurred, new ErrorOccurredEventArgs(ee));
					errorNum = ee.ErrorNumber;
				} else {
					errorNum = (int)DownloadManagerErrors.APPLICATION_UNKNOWN_ERROR;
				}
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, errorNum));
				return false;
			} catch (Exception e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Error occurred while copying file for update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
				int errorNum = (int)DownloadManagerErrors.DM_DOWNLOADERROR;
				FireEvent(EventName.Downloaded, new UpdateStatusEventArgs(_update, false, errorNum));
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Performs the mechanics of downloading a file in the background.
		/// </summary>
		/// <param name="url">Url from which to download the file</param>
		/// <param name="destinationFilename">Location to save the file in (local, relative path)</param>
		/// <param name="fileSize">Size of the file to be downloaded.</param>
		#region Code

		protected virtual void PerformDownload(string url, string destinationFilename, long fileSize) {
			if (url == null) {
				throw new System.ArgumentNullException("url");
			}
			if (destinationFilename == null) {
				throw new System.ArgumentNullException("destinationFilename");
			}
			if (fileSize <= 0) {
				throw new System.ArgumentOutOfRangeException("fileSize");
			}

			Logger.DefaultInstance.TryLog(null, LogMessages.GetLogMessage("Initiating file transfer for file: ") + url + " ==> Destination File: " + destinationFilename);

			ICommunicationProvider comProvider = GetCommunicationProvider();

			bool loopFlag = true;
			while (loopFlag) {
				_pauseWaitEvent.WaitOne();

				//This loop handles retrying to download the file after the connection is dropped.
				long startLocation = GetStartLocation(destinationFilename);
				// A start location at or past the expected size means the file is already
				// complete. The loop ends without any request.
				if (startLocation >= fileSize) {
					//The file is already downloaded.  This case occurs when the connection drops
					//when the file being downloaded is complete, but the validation wasn't done yet.
					loopFlag = false;
				} else {
					IHttpWebResponse httpResponse = null;
					System.IO.Stream sourceStream = null;
					try {
						if (_update.IsOnNetworkDrive) {
							sourceStream = GetFileStream(url, FileMode.Open, FileAccess.Read, FileShare.None);
							sourceStream.Seek(startLocation, SeekOrigin.Begin);
						} else {
							// Over HTTP the response starts at startLocation. On a network drive
							// the same offset is reached by seeking the source file.
							httpResponse = comProvider.GetWebResponse(url, (int)startLocation);
							sourceStream = httpResponse.GetResponseStream();
						}

						// Append mode writes new bytes after the ones already on disk. That is why
						// the start location equals the current file length.
						using (System.IO.Stream destinationStream = GetFileStream(destinationFilename, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
							//If the entire file is complete, we're done.  Otherwise, loop back to resume the download.
							loopFlag = !PerformDownloadLoop(sourceStream, destinationStream);
						}
					} catch {
						//This catch block prevents a resource leak.
						if (sourceStream != null) {
							sourceStream.Close();
							sourceStream = null;
						}
						if (httpResponse != null) {
							httpResponse.Close();
							httpResponse = null;
						}
						if (!_paused) {
							throw;
						}
					} finally {
						//This will close the Response object for the current iteration of the loop.
						if (sourceStream != null) {
							sourceStream.Close();
						}
						if (httpResponse != null) {
							httpResponse.Close();
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// This method does the actual transferring of data from sourceStream to destinationStream,
		/// stopping as the downloader is paused (if applicable) or as downloading is complete.
		/// </summary>
		/// <param name="sourceStream">The file to download from.  If sourceStream is null, an ArgumentNullException is thrown.</param>
		/// <param name="destinationStream">Location to save the file in (local, relative path)  If destinationStream is null, an ArgumentNullException is thrown.</param>
		/// <returns>A bool indicating whether or not the download is complete</returns>
		#region Code

		protected virtual bool PerformDownloadLoop(System.IO.Stream sourceStream, System.IO.Stream destinationStream) {
			if (sourceStream == null) {
				throw new System.ArgumentNullException("sourceStream");
			}
			if (destinationStream == null) {
				throw new System.ArgumentNullException("destinationStream");
			}

			bool complete = false;

			// A 16 KB buffer means pausing and progress are checked after at most 16 KB.
			byte[] buffer = new byte[16 * 1024]; //16KB
			DateTime lastUpdateTime = DateTime.MinValue;
			while (true) {

				// Pausing is seen only between 16 KB chunks. Returning false makes PerformDownload
				// loop back, block on the pause event, and then resume from the bytes on disk.
				if (_paused) {
					complete = false;
					break;
				}




				int bytesRead = 0;
				try {
					bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
				} catch (Exception e) {
					if (e is System.IO.IOException || e is System.Net.WebException) {
						UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Failed to read from source file for update: ") + _update.Name);
						UpdateProcessManager.Logger.TryLog(this, e);
						throw new ErrorException(DownloadManagerErrors.DM_READ_FAILED, e);
					} else {
						throw;
					}
				}

				// A read of zero bytes means the source stream has ended, and only this counts as
				// a complete file.
				if (bytesRead == 0) {
					complete = true;
					break;
				} else {
					try {
						destinationStream.Write(buffer, 0, bytesRead);
						_bytesDownloaded += bytesRead;
						_bytesDownloadedSinceLastRateUpdate += bytesRead;
						// Here the event carries only this chunk's byte count. The first
						// DownloadSizeCalculated from Download carries the bytes already on disk,
						// so a listener summing the events gets the running total.
						FireEvent(EventName.DownloadSizeCalculated, new DownloadSizeCalculatedEventArgs(bytesRead, 0));
						lastUpdateTime = UpdateProgress(lastUpdateTime);
					} catch (System.Exception e) {
						UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Failed to properly write to destination file while downloading ") + _update.Name);
						UpdateProcessManager.Logger.TryLog(this, e);
						if (e is System.IO.IOException) {
							throw;
						}
					}
				}
			}
			return complete;
		}

		#endregion

		/// <summary>
		/// Returns the total size of all the files in the specified update that have already been downloaded.
		/// </summary>
		/// <param name="update">The update for which to check the status of already downloaded bytes</param>
		/// <returns>The number of bytes of update that have already been downloaded.</returns> 
		#region Code

		protected virtual long ComputeBytesAlreadyDownloaded(Update update) {
			if(update == null) {
				throw new ArgumentNullException("update");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Begin compute bytes already downloaded for update: ") + _update.Name);
			long bytesAlreadyDownloadedCnt = 0;

			try {
				//loop through & check already downloaded files 
				IFileInfo fileInfo;
				foreach (FileInformation file in update.Files) {
					// Files whose combined path resolves outside LocalDirectory count as zero
					// bytes.
					if (!IsInsideDirectory(update.LocalDirectory, update.LocalDirectory + file.FileName)) {
						continue;
					}
					fileInfo = GetFileInfo(update.LocalDirectory + file.FileName);

					//if the file is there, update byte counter & move on 
					if (fileInfo.Exists == true) {
						//update counter
						bytesAlreadyDownloadedCnt += fileInfo.Length;
					}
				}
			} catch (System.IO.IOException e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Encountered an IO Exception while computing bytes already downloaded for update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
			} catch (System.Exception e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Encountered an Exception while computing bytes already downloaded for update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
			}

			return bytesAlreadyDownloadedCnt;
		}

		#endregion


		/// <summary>
		/// Initializes all the folders on the destination drive for the specified update
		/// </summary>
		/// <param name="update">The update for which to initialize the download directories</param>
		#region Code

		protected virtual void InitializeDownloadDirectories(Update update) {
			if(update == null) {
				throw new ArgumentNullException("update");
			}

			try {
				//Running thru update.files for the directories that the package needs currently
				IFileInfo fileInfo;
				IDirectoryInfo directoryInfo;

				foreach (FileInformation file in update.Files) {
					//Get Local File Information for the directory to download into  
					if (!IsInsideDirectory(update.LocalDirectory, update.LocalDirectory + file.FileName)) {
						continue;
					}
					fileInfo = GetFileInfo(update.LocalDirectory + file.FileName);
					directoryInfo = GetDirectoryInfo(fileInfo.DirectoryName);

					//check & create directory
					if (!directoryInfo.Exists) {
						directoryInfo.Create();
					}
				}
			} catch (System.IO.IOException e) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("An IO Exception occurred while initializing folders for update: ") + _update.Name);
				UpdateProcessManager.Logger.TryLog(this, e);
				// Any IOException here is reported as DM_NOT_ENOUGH_RIGHT. Download turns it into
				// a failed Downloaded event.
				throw new ErrorException(DownloadManagerErrors.DM_NOT_ENOUGH_RIGHT);
			}
		}

		#endregion

		/// <summary>
		/// Updates the download progress (if it is time to) and returns the new last update time.
		/// </summary>
		/// <param name="lastUpdateTime">Last time the download progress was udpated.</param>
		/// <returns>The new last update time.</returns>
		#region Code

		protected virtual DateTime UpdateProgress(DateTime lastUpdateTime) {
			DateTime now = DateTime.Now;

			// Progress is reported at most once every 200 ms. lastUpdateTime starts at
			// DateTime.MinValue, so the first chunk always reports. The value is a fraction, e.g.
			// 5 MB done of a 20 MB update gives 0.25.
			if (now >= lastUpdateTime + TimeSpan.FromMilliseconds(200)) {
				if (!_paused) {
					FireEvent(EventName.DownloadProgressUpdated, new UpdateDownloadProgressUpdatedEventArgs(_update, ((float)_bytesDownloaded / (float)_update.Size)));
				}
				UpdateRate();
				return now;
			}
			return lastUpdateTime;
		}

		#endregion

		/// <summary>
		/// Updates the current download rate based on how many bytes have been downloaded and the time spent downloading.
		/// </summary>
		#region Code

		protected virtual void UpdateRate() {
			// The first call only opens a window and reports no rate. Download normally sets the
			// start time before any bytes flow.
			if(!_previousRateUpdateTime.HasValue) {
				//Start the rate count
				_previousRateUpdateTime = DateTime.Now;
				_bytesDownloadedSinceLastRateUpdate = 0;
				return;
			}

			DateTime now = DateTime.Now;
			DateTime previousRateUpdateTime = _previousRateUpdateTime.Value;

			TimeSpan timeSpan = now - previousRateUpdateTime;

			// A gap over 2 seconds gives a misleading rate. The sample is dropped and a new
			// measuring window starts.
			if(timeSpan.TotalMilliseconds > 2000) {		//Network may have been down for a while.
				_previousRateUpdateTime = now;
				_bytesDownloadedSinceLastRateUpdate = 0;
				return;
			}

			// Bytes per second for this window, e.g. 327,680 bytes over 0.2 s gives 1,638,400
			// bytes/s.
			double rate = _bytesDownloadedSinceLastRateUpdate / timeSpan.TotalSeconds;

			_previousRateUpdateTime = now;
			_bytesDownloadedSinceLastRateUpdate = 0;
			
			//Average in this rate with the previous x readings
			if(_rates.Count == NumRatesToWeigh) {
				_rates.Dequeue();
			}
			_rates.Enqueue(rate);

			//Compute the average
			double averageRate = 0;
			foreach (double lastRate in _rates) {
				averageRate = averageRate + lastRate;  
			}
			// The count is at least 1 here because a sample was just enqueued, so this never
			// divides by zero.
			averageRate = averageRate / _rates.Count;

			if (!_paused) {
				FireEvent(EventName.DownloadRateUpdated, new UpdateDownloadRateUpdatedEventArgs(_update, averageRate));
			}
		}

		#endregion

		/// <summary>
		/// Returns the start location to resume a download for the given file.
		/// </summary>
		/// <param name="destinationFilename">File that is being downloaded.</param>
		/// <returns>A long indicating the start location</returns>
		#region Code

		private static bool IsInsideDirectory(string baseDirectory, string path) {
			// Both paths are made absolute before comparing, so ".." segments are resolved first.
			// A null or empty base means the current directory.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				basePath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		protected virtual long GetStartLocation(string destinationFilename) {
			if (destinationFilename == null) {
				throw new System.ArgumentNullException("destinationFilename");
			}

			// The resume offset is the local file's length, or 0 when there is no local file yet.
			IFileInfo fi = GetFileInfo(destinationFilename);
			if (fi.Exists) {
				return fi.Length;
			}
			return 0;
		}

		#endregion


		/// <summary> 
		/// Return a boolean to determine if the file needs to be re-downloaded 
		/// The following conditions will flag a re-download
		/// 1.  File exists & Source File Modified flag is later then file creation date 
		/// 2.  File exists & Source File canceled download as Source File is smaller then current file 
		/// </summary> 
		/// <param name="url">location of the source file</param> 
		/// <param name="destinationFilename">local file the source is downloaded into</param> 
		/// <param name="expectedSize">the size of the file in bytes</param> 
		/// <returns>true if the file needs to be re-downloaded, false other wise</returns> 
		#region Code

		protected virtual bool CheckExistingFileInfo(string url, string destinationFilename, long expectedSize) {
			if (url == null) {
				throw new ArgumentNullException("url");
			}
			if (destinationFilename == null) {
				throw new ArgumentNullException("destinationFilename");
			}

			IFileInfo destFileInfo = GetFileInfo(destinationFilename);

			if (destFileInfo.Exists) {
				DateTime modifiedDate;
				long contentSize = 0;

				if (_update.IsOnNetworkDrive) {
					IFileInfo srcFileInfo = GetFileInfo(url);
					modifiedDate = srcFileInfo.LastWriteTime;
					contentSize = srcFileInfo.Length;
				} else {
					ICommunicationProvider comProvider = GetCommunicationProvider();
					// This request has no start offset. Only its Last-Modified and Content-Length
					// values are read.
					using (IHttpWebResponse httpResponse = comProvider.GetWebResponse(url)) {
						modifiedDate = httpResponse.LastModified;
						contentSize = httpResponse.ContentLength;
					}
				}

				// The local file is fetched again when the source changed on or after the local
				// file was created.
				if (modifiedDate >= destFileInfo.CreationTime) {
					return true;
				} else {
					// It is also fetched again when the local file is larger than the source, e.g.
					// 6 MB on disk against a 5 MB source. Such a file cannot be a partial copy.
					// Otherwise the file is kept and the download resumes from its length.
					if (contentSize < destFileInfo.Length) {
						return true;
					} else {
						return false;
					}
				}
			} else {
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Performs a validation (hash comparison) of the update files.
		/// </summary>
		/// <param name="update">The update being downloaded</param>
		/// <returns>An array of integers containing the results of the hash comparison for each file.</returns>
		#region Code

		protected virtual int[] ValidateDownload(Update update) {
			if (update == null) {
				throw new ArgumentNullException("update");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Begin validating the downloaded package: ") + update.Name);

			int[] fileStatus = new int[update.Files.Count];
			bool isValid = true;

			for (int i = 0; i < update.Files.Count; i++) { //if valid file
				// Files carrying none of the three hashes keep the array's default of 0 and are
				// not checked at all. MD5 wins over SHA1, and SHA1 wins over SHA2.
				if (update.Files[i].MD5Hash != null) {
					fileStatus[i] = ValidateFile(Path.Combine(update.LocalDirectory, update.Files[i].FileName), update.Files[i].Size, update.Files[i].MD5Hash);
				} else if (update.Files[i].SHA1Hash != null) {
					fileStatus[i] = ValidateFileSHA1(Path.Combine(update.LocalDirectory, update.Files[i].FileName), update.Files[i].Size, update.Files[i].SHA1Hash);
				} else if (update.Files[i].SHA2Hash != null) {
					fileStatus[i] = ValidateFileSHA2(Path.Combine(update.LocalDirectory, update.Files[i].FileName), update.Files[i].Size, update.Files[i].SHA2Hash);
				}

				if (fileStatus[i] != (int)DownloadManagerErrors.DM_SUCCESS) {
					isValid = false;
				}
			}

			// On success the per-file array is replaced by a single 0, which is what DownloadFiles
			// tests for.
			if (isValid) {
				//If all the files are valid, return an array of length 1 since we don't
				//check the array for the package anyway.
				return new int[1];
			} else {
				return fileStatus;
			}

		}

		#endregion

		/// <summary>
		/// Validates that the downloaded file is the same size and has the same MD5 as the patch file in the SMARTLINK server.
		/// </summary>
		/// <param name="filename">Name of the file to validate.</param>
		/// <param name="expectedSize">Expected size of the file in bytes</param>
		/// <param name="expectedMD5">Expected MD5 of the file</param>
		/// <returns>An integer that indicates the status of the validation (0 if the file is okay)</returns>
		#region Code

		protected virtual int ValidateFile(string filename, long expectedSize, string expectedMD5) {
			if (filename == null) {
				throw new ArgumentNullException("filename");
			}
			if (expectedMD5 == null) {
				throw new ArgumentNullException("expectedMD5");
			}
			if (expectedSize <= 0) {
				throw new ArgumentOutOfRangeException("expectedSize");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validating downloaded file: ") + filename);

			//Make sure the file exists and is the correct length...
			IFileInfo fInfo = GetFileInfo(filename);
			if (!fInfo.Exists) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file doesn't exist: ") + filename);
				return (int)DownloadManagerErrors.DM_DOWNLOAD_NOT_EXIST;
			} else if (fInfo.Length != expectedSize) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file length is incorrect: ") + filename);
				// A file of the wrong length is deleted, so the next attempt starts from byte zero
				// instead of appending to it. A missing file returns before any delete.
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INVALIDDATASIZE;
			}


			//Generate the MD5 Hash...
			if (MD5Generator.DefaultInstance.GenerateMD5Hash(filename) != expectedMD5) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - integrity check: ") + filename);
				// A hash mismatch also deletes the file, so it is never resumed.
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INTEGRITY;
			}

			return (int)DownloadManagerErrors.DM_SUCCESS;

		}

		#endregion

		/// <summary>
		/// Validates that the downloaded file is the same size and has the same SHA1 as the patch file in the SMARTLINK server.
		/// </summary>
		/// <param name="filename">Name of the file to validate.</param>
		/// <param name="expectedSize">Expected size of the file in bytes</param>
		/// <param name="expectedSHA1">Expected SHA1 of the file</param>
		/// <returns>An integer that indicates the status of the validation (0 if the file is okay)</returns>
		#region Code

		protected virtual int ValidateFileSHA1(string filename, long expectedSize, string expectedSHA1) {
			if (filename == null) {
				throw new ArgumentNullException("filename");
			}
			if (expectedSHA1 == null) {
				throw new ArgumentNullException("expectedSHA1");
			}
			if (expectedSize <= 0) {
				throw new ArgumentOutOfRangeException("expectedSize");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validating downloaded file: ") + filename);

			//Make sure the file exists and is the correct length...
			IFileInfo fInfo = GetFileInfo(filename);
			if (!fInfo.Exists) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file doesn't exist: ") + filename);
				return (int)DownloadManagerErrors.DM_DOWNLOAD_NOT_EXIST;
			} else if (fInfo.Length != expectedSize) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file length is incorrect: ") + filename);
				// As with the MD5 check, a wrong-length file is deleted so a retry starts from
				// zero.
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INVALIDDATASIZE;
			}


			//Generate the SHA1 Hash...
			if (SHA1Generator.DefaultInstance.GenerateSHA1Hash(filename) != expectedSHA1) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - integrity check: ") + filename);
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INTEGRITY;
			}

			return (int)DownloadManagerErrors.DM_SUCCESS;

		}

		#endregion

		/// <summary>
		/// Validates that the downloaded file is the same size and has the same SHA2 as the patch file in the SMARTLINK server.
		/// </summary>
		/// <param name="filename">Name of the file to validate.</param>
		/// <param name="expectedSize">Expected size of the file in bytes</param>
		/// <param name="expectedSHA2">Expected SHA2 of the file</param>
		/// <returns>An integer that indicates the status of the validation (0 if the file is okay)</returns>
		#region Code

		protected virtual int ValidateFileSHA2(string filename, long expectedSize, string expectedSHA2) {
			if (filename == null) {
				throw new ArgumentNullException("filename");
			}
			if (expectedSHA2 == null) {
				throw new ArgumentNullException("expectedSHA2");
			}
			if (expectedSize <= 0) {
				throw new ArgumentOutOfRangeException("expectedSize");
			}

			UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validating downloaded file: ") + filename);

			//Make sure the file exists and is the correct length...
			IFileInfo fInfo = GetFileInfo(filename);
			if (!fInfo.Exists) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file doesn't exist: ") + filename);
				return (int)DownloadManagerErrors.DM_DOWNLOAD_NOT_EXIST;
			} else if (fInfo.Length != expectedSize) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - file length is incorrect: ") + filename);
				// As with the MD5 check, a wrong-length file is deleted so a retry starts from
				// zero.
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INVALIDDATASIZE;
			}


			//Generate the SHA2 Hash...
			if (SHA2Generator.DefaultInstance.GenerateSHA2Hash(filename) != expectedSHA2) {
				UpdateProcessManager.Logger.TryLog(this, LogMessages.GetLogMessage("Validation failed - integrity check: ") + filename);
				DeleteFile(filename);
				return (int)DownloadManagerErrors.DM_INTEGRITY;
			}

			return (int)DownloadManagerErrors.DM_SUCCESS;

		}

		#endregion

	#endregion
    
	#region Private Enum
        /// <summary>
        /// Events enum.
        /// </summary>
        /// <remarks>This is used to manage subscriptions to specific events.</remarks>
		internal enum EventName {
            NONE,
            Downloading,
			DownloadProgressUpdated,
			DownloadRateUpdated,
			DownloadPaused,
			DownloadResumed,
			Downloaded,
			ErrorOccurred,
			DownloadSizeCalculated
		}
		#endregion
	}
	#endregion
}
