using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateProcess.Properties;
using Xceed.Grid;
using Xceed.Grid.Editors;
using Xceed.Grid.Viewers;

namespace Torlalor.UpdateManager.UpdateProcess
{
   /// <summary>
   /// The UpdateProcessView provides GUI for product update process.
   /// </summary>
   public class UpdateProcessView : LocationSavingForm, IUpdateProcessView
   {
       /// <summary>
       /// Shows the properties of the schedule information of the 
       /// configuration information set by the administrator for 
       /// the product updates check to occur periodically.
       /// </summary>
       private ScheduleInfo _scheduleInfo = new UpdateScheduleInfo().scheduleInfo;

      // Our controller.
      protected IUpdateProcessController _controller;
      
      // Map between the update and the datarow it's sitting in. 
      // This lets us update the appropriate row when events fire indicating
      // a particular update has changed.
      protected Dictionary<Update, DataRow> _updateToDownloadRowMap = new Dictionary<Update, DataRow>();
      protected Dictionary<Update, DataRow> _updateToInstallRowMap = new Dictionary<Update, DataRow>();

      // Keep track of whether the process is currently paused (or resumed).
      protected bool _paused;

      // Keep track of whether the process is cancelled. We need to do this so that 
      // we know if it's ok to shut down the splash screen. Since it's shown
      // modal we can't close it when we click the cancel button and wait for
      // the download engine to respond with a cancel event. We can close it
      // when the when the cancel button is clicked but if that's the case, we
      // need to know not to close it when the installing engine sends an
      // UpdateProcessCompleted event.
      protected bool _cancelled;

      // Keep track of whether the process is finished.
      protected bool _complete;
      
      // Pause all downloads label, we need to keep a reference to enable or disable it.
      protected LinkLabel _pauseLabel;
      // Keep track of the progressBarRefreshThread, we need this to be able to stop/start the thread.
      protected Thread _progressBarRefreshThread;
      // Keep track of the download progress; indexed by update, could potentially be used to resume download progress should download get paused.
      protected Dictionary<Update, int> _cachedDownloadProgress = new Dictionary<Update, int>();
      // Keep track of the update being installed.
      protected Update _installingUpdate;
      // Keep track of the updates being downloaded.
      protected int _downloadingUpdatesCount;
      // Between the LinkLabel and the Error Code
      protected Dictionary<LinkLabel, int> _linkLabelToErrorCode = new Dictionary<LinkLabel, int>();
      // Keep track of download size
      protected long _downloadSize = 0;
      // Product Running form;
      protected ProductRunningForm _productRunningForm;

      private System.ComponentModel.IContainer components;
      internal System.Windows.Forms.Label _statusLabel;
      internal System.Windows.Forms.SplitContainer _splitContainer;
      internal System.Windows.Forms.GroupBox _downloadStatusBox;
      internal System.Windows.Forms.GroupBox _installStatusBox;
      internal System.Windows.Forms.GroupBox _lineGroupBox;
      internal System.Windows.Forms.Label _updateManagerLabel;
      internal System.Windows.Forms.Button _okCancelButton;
      private Xceed.Grid.DataRow _downloadDataRowTemplate;
      private Xceed.Grid.GroupByRow _downloadGroupByRow;
      private Xceed.Grid.ColumnManagerRow _downloadColumnManagerRow;
      private Xceed.Grid.DataRow _installDataRowTemplate;
      private Xceed.Grid.GroupByRow _installGroupByRow;
      private Xceed.Grid.ColumnManagerRow _installColumnManagerRow;
      private Xceed.Grid.GridControl _downloadStatusGrid;
      private Xceed.Grid.GridControl _installStatusGrid;
      private System.Windows.Forms.NotifyIcon notifyIconUM;
      internal System.Windows.Forms.Label _downloadStatusLabel;
      private System.Windows.Forms.ToolTip _toolTip;

      /// <summary>
      /// Constructs a new UpdateProcessView.
      /// </summary>      
      public UpdateProcessView()
      {
            // Activate the license so we don't get the nasty splash asking to purchase
            // the trial version of the full version.
         if (!string.IsNullOrEmpty(UpdateManagerConstants.XceedGridLicenseKey))
         {
            // The key is set only when a constant is present. Otherwise the grid runs unlicensed.
            string xceedUpdateManagerLicenseKey = Cryption.Crypt(UpdateManagerConstants.XceedGridLicenseKey, 13);
            Xceed.Grid.Licenser.LicenseKey = xceedUpdateManagerLicenseKey;
            Xceed.Grid.Licenser.LicenseKey = xceedUpdateManagerLicenseKey;
         }

         // Standard Windows Forms stuff.
         InitializeComponent();

         // Do localization.
         this.LoadLocalizedStrings();

         // The grids need the controls created by InitializeComponent, and the pause label needs
         // the localized strings.
         this.InitializeGrids();
      }

      /// <summary>
      /// Initializes the download and install grids.
      /// </summary>
      protected virtual void InitializeGrids()
      {
         // Add a row to the download grid to indicate the download rate and pause all downloads.
         _downloadStatusGrid.Columns.Add(new Column("Status", typeof(string)));
         _downloadStatusGrid.Columns.Add(new Column("Action", typeof(object)));
         _downloadStatusGrid.Columns[0].HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Center;
         _downloadStatusGrid.Columns[1].HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Center;
         _downloadStatusGrid.Columns[0].Fixed = true;
         _downloadStatusGrid.Columns[1].Fixed = true;

         // Install grid is populated with just two columns: title and status.
         _installStatusGrid.Columns.Add(new Column("Title", typeof(string)));
         _installStatusGrid.Columns.Add(new Column("Status", typeof(string)));
         _installStatusGrid.Columns[0].HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Center;
         _installStatusGrid.Columns[1].HorizontalAlignment = Xceed.Grid.HorizontalAlignment.Center;
         _installStatusGrid.Columns[0].Fixed = true;
         _installStatusGrid.Columns[1].Fixed = true;

         // This status row is always data row 0 of the download grid. The rate and pause code
         // writes to DataRows[0] and relies on update rows being added after it.
         DataRow downloadStatusRow = _downloadStatusGrid.DataRows.AddNew();
         downloadStatusRow.Cells[0].Value = Strings.DownloadRate;
         downloadStatusRow.Cells[0].ReadOnly = true;

         this._pauseLabel = new LinkLabel();
         // The label stays disabled until at least one download is running.
         this._pauseLabel.Enabled = false;
         this._pauseLabel.TextAlign = ContentAlignment.MiddleCenter;
         this._pauseLabel.Text = Strings.PauseAllDownloads;
         this._pauseLabel.Click += new EventHandler(_pauseLabel_Click);
         CellViewerManager cellViewerManager = new CellViewerManager(this._pauseLabel, string.Empty);
         // An editor as well as a viewer is set so that clicks reach the link label inside the
         // cell.
         CellEditorManager cellEditorManager = new CellEditorManager(this._pauseLabel, string.Empty, true, true);
         downloadStatusRow.Cells[1].CellEditorManager = cellEditorManager;
         downloadStatusRow.Cells[1].CellViewerManager = cellViewerManager;
         downloadStatusRow.HotVisualStyle.OverrideUIStyle = true;

         downloadStatusRow.EndEdit();
         this.UpdateGridColumnWidths();
      }

      /// <summary>
      /// Resizes the columns in each grid.
      /// </summary>
      protected virtual void UpdateGridColumnWidths()
      {
         // This runs from SizeChanged, which can fire before the columns exist, so it is skipped
         // while there are none.
         if (_downloadStatusGrid.Columns.Count > 0)
         {
            // The first column takes half the width, truncated, and the second takes the remainder
            // so the columns always fill the grid. A width of 899 gives 449 and 450.
            _downloadStatusGrid.Columns[0].Width = (int)(_downloadStatusGrid.Width * .5f);
            _downloadStatusGrid.Columns[1].Width = _downloadStatusGrid.Width - _downloadStatusGrid.Columns[0].Width;
         }
         if (_installStatusGrid.Columns.Count > 0)
         {
            _installStatusGrid.Columns[0].Width = (int)(_installStatusGrid.Width * .5f);
            _installStatusGrid.Columns[1].Width = _installStatusGrid.Width - _installStatusGrid.Columns[0].Width;
         }
      }

      /// <summary>
      /// Sets the localization of all UI elements.
      /// </summary>
      protected virtual void LoadLocalizedStrings()
      {
         // Localize the window caption.
         this.Text = Strings.UpdateDialogTitle;

         // Localize group boxes.
         _downloadStatusBox.Text = Strings.DownloadStatus;
         _installStatusBox.Text = Strings.InstallStatus;
         _updateManagerLabel.Text = Strings.UpdateManagerTitle;
         _toolTip.SetToolTip(_okCancelButton, Strings.Cancel);

         // Localize resources.
         _okCancelButton.Image = Resources.Cancel_UM;
      }

      /// <summary>
      /// Registers the controller after event handlers have been wired up, 
      /// etc. so that the controller can start firing events and the GUI
      /// can respond appropriately.
      /// </summary>
      /// <param name="controller">The controller to be used to control the GUI logic.</param>
      public void SetController(IUpdateProcessController controller)
      {
         if (null == controller)
         {
            // A null controller would leave the view with no event source and no target for the
            // buttons.
            throw new ArgumentNullException("controller");
         }
         if (null != _controller)
         {
            // Setting the controller twice would leave handlers on the first controller, so it can
            // be set only once.
            throw new InvalidOperationException("The controller can only be set once, and SetController() has already been called.");
         }
         _controller = controller;
         // Subscribing after the field is stored lets SubscribeToControllerEvents check for it,
         // and every handler can rely on it.
         this.SubscribeToControllerEvents();
      }

      /// <summary>
      /// Wires up event handlers to controller events.
      /// </summary>
      protected virtual void SubscribeToControllerEvents()
      {
         if (null == _controller)
         {
            throw new InvalidOperationException("The controller must be registered via SetController before attempting to subscribe to controller events.");
         }

         _controller.DownloadListPopulated += new EventHandler<UpdateListPopulatedEventArgs>(Controller_DownloadListPopulated);
         _controller.DownloadRateUpdated += new EventHandler<DownloadRateUpdatedEventArgs>(Controller_DownloadRateUpdated);
         _controller.InstallListPopulated += new EventHandler<UpdateListPopulatedEventArgs>(Controller_InstallListPopulated);
         _controller.UpdateDownloaded += new EventHandler<UpdateStatusEventArgs>(Controller_UpdateDownloaded);
         _controller.UpdateDownloading += new EventHandler<UpdateEventArgs>(Controller_UpdateDownloading);
         _controller.UpdateDownloadPaused += new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadPaused);
         _controller.UpdateDownloadProgressUpdated += new EventHandler<UpdateDownloadProgressUpdatedEventArgs>(Controller_UpdateDownloadProgressUpdated);
         _controller.UpdateDownloadResumed += new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadResumed);
         _controller.UpdateInstalled += new EventHandler<UpdateStatusEventArgs>(Controller_UpdateInstalled);
         _controller.UpdateInstalling += new EventHandler<UpdateEventArgs>(Controller_UpdateInstalling);
         _controller.UpdateProcessCancelled += new EventHandler(Controller_UpdateProcessCancelled);
         _controller.UpdateProcessCompleted += new EventHandler<UpdateProcessCompletedEventArgs>(Controller_UpdateProcessCompleted);
         _controller.UpdateProcessStarted += new EventHandler(Controller_UpdateProcessStarted);
         _controller.UpdateInstallCancelled += new EventHandler<UpdateEventArgs>(Controller_UpdateInstallCancelled);
         _controller.UpdateDownloadCancelled += new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadCancelled);
         _controller.ProductCloseRequired += new EventHandler<ProductCloseRequiredEventArgs>(Controller_ProductCloseRequired);
         _controller.ProductRunningDialogCloseRequired += new EventHandler<EventArgs>(Controller_ProductRunningDialogCloseRequired);
         _controller.ErrorOccurred += new EventHandler<ErrorOccurredEventArgs>(Controller_ErrorOccurred);
         _controller.NoConnectionOnResumeFromSystemStandby += new EventHandler(OnNoConnectionOnResumeFromSystemStandby);
         _controller.SelfUpdateInstalling += new EventHandler(Controller_SelfUpdateInstalling);
         _controller.ExitRequired += new EventHandler<ExitRequiredEventArgs>(Controller_ExitRequired);
         _controller.DownloadSizeCalculated += new EventHandler<DownloadSizeCalculatedEventArgs>(Controller_DownloadSizeCalculated);
         _controller.RestartRequired += new EventHandler<EventArgs>(Controller_RestartRequired);
         _controller.SelfUpdateInstallingRestartRequired += new EventHandler(Controller_SelfUpdateInstallingRestartRequired);
         _controller.UpdateInstallingRestartRequired += new EventHandler(Controller_UpdateInstallingRestartRequired);
      }

      /// <summary>
      /// Unwires event handlers from controller events.
      /// </summary>
      protected virtual void UnsubscribeFromControllerEvents()
      {
         if (null != _controller)
         {
            // The new delegates compare equal to the ones added earlier because they share the
            // same target and method, so removing them works.
            _controller.DownloadListPopulated -= new EventHandler<UpdateListPopulatedEventArgs>(Controller_DownloadListPopulated);
            _controller.DownloadRateUpdated -= new EventHandler<DownloadRateUpdatedEventArgs>(Controller_DownloadRateUpdated);
            _controller.InstallListPopulated -= new EventHandler<UpdateListPopulatedEventArgs>(Controller_InstallListPopulated);
            _controller.UpdateDownloaded -= new EventHandler<UpdateStatusEventArgs>(Controller_UpdateDownloaded);
            _controller.UpdateDownloading -= new EventHandler<UpdateEventArgs>(Controller_UpdateDownloading);
            _controller.UpdateDownloadPaused -= new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadPaused);
            _controller.UpdateDownloadProgressUpdated -= new EventHandler<UpdateDownloadProgressUpdatedEventArgs>(Controller_UpdateDownloadProgressUpdated);
            _controller.UpdateDownloadResumed -= new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadResumed);
            _controller.UpdateInstalled -= new EventHandler<UpdateStatusEventArgs>(Controller_UpdateInstalled);
            _controller.UpdateInstalling -= new EventHandler<UpdateEventArgs>(Controller_UpdateInstalling);
            _controller.UpdateProcessCancelled -= new EventHandler(Controller_UpdateProcessCancelled);
            _controller.UpdateProcessCompleted -= new EventHandler<UpdateProcessCompletedEventArgs>(Controller_UpdateProcessCompleted);
            _controller.UpdateProcessStarted -= new EventHandler(Controller_UpdateProcessStarted);
            _controller.UpdateInstallCancelled -= new EventHandler<UpdateEventArgs>(Controller_UpdateInstallCancelled);
            _controller.UpdateDownloadCancelled -= new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadCancelled);
            _controller.ProductCloseRequired -= new EventHandler<ProductCloseRequiredEventArgs>(Controller_ProductCloseRequired);
            _controller.ProductRunningDialogCloseRequired -= new EventHandler<EventArgs>(Controller_ProductRunningDialogCloseRequired);
            _controller.ErrorOccurred -= new EventHandler<ErrorOccurredEventArgs>(Controller_ErrorOccurred);
            _controller.NoConnectionOnResumeFromSystemStandby -= new EventHandler(OnNoConnectionOnResumeFromSystemStandby);
            _controller.SelfUpdateInstalling -= new EventHandler(Controller_SelfUpdateInstalling);
            _controller.ExitRequired -= new EventHandler<ExitRequiredEventArgs>(Controller_ExitRequired);
            _controller.DownloadSizeCalculated -= new EventHandler<DownloadSizeCalculatedEventArgs>(Controller_DownloadSizeCalculated);
            _controller.RestartRequired -= new EventHandler<EventArgs>(Controller_RestartRequired);
            _controller.SelfUpdateInstallingRestartRequired -= new EventHandler(Controller_SelfUpdateInstallingRestartRequired);
            _controller.UpdateInstallingRestartRequired -= new EventHandler(Controller_UpdateInstallingRestartRequired);
         }
      }
      #region events

      /// <summary>
      /// Fired when Controller raises the ExitRequired event.
      /// Hides the form without exiting.
      /// </summary>
      /// <param name="sender">The object which raised the event.</param>
      /// <param name="e">e.Forced
      /// True if the system is about to shutdown or restart, false otherwise.</param>
      protected void Controller_ExitRequired(object sender, ExitRequiredEventArgs e)
      {
         if (this.InvokeRequired)
         {
            // Invoke marshals the call to the UI thread and blocks until it finishes. The handler
            // then re-enters on the UI thread and the return skips the rest on the worker thread.
            this.Invoke(new EventHandler<ExitRequiredEventArgs>(Controller_ExitRequired), new object[] { sender, e });
            return;
         }

         // Setting complete makes a later Close go through the finishing branch of FormClosing
         // instead of hiding to the notification area.
         _complete = true;
         if (e.ForceExit)
         {
            // If the system is shutting down, we need to also close the UM process
            Close();
         }
      }
      
      /// <summary>
      /// Fired when a self update is installing.
      /// </summary>
      /// <param name="sender">The object which raised the event.</param>
      /// <param name="e">The event arguments.</param>
      protected virtual void Controller_SelfUpdateInstalling(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(Controller_SelfUpdateInstalling), new object[] { sender, e });
            return;
         }

         string message = Strings.SelfUpdateExitNotice;
         string caption = Strings.UpdateManagerTitle;

         MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      protected virtual void Controller_SelfUpdateInstallingRestartRequired(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(Controller_SelfUpdateInstallingRestartRequired), new object[] { sender, e });
            return;
         }

         string message = Strings.SelfUpdateRestartRequiredMsg;
         string caption = Strings.UpdateManagerTitle;

         // Both answers are reported, with true only for Yes.
         if (DialogResult.Yes == MessageBox.Show(this, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Information))
         {
            SelfUpdateRestartRequiredStatusEventArgs ea = new SelfUpdateRestartRequiredStatusEventArgs(true);
            UpdateProcessController controller = new UpdateProcessController();
            controller.SelfUpdateRestartRequiredStatus(this, ea);
         }
         else
         {
            SelfUpdateRestartRequiredStatusEventArgs ea = new SelfUpdateRestartRequiredStatusEventArgs(false);
            UpdateProcessController controller = new UpdateProcessController();
            controller.SelfUpdateRestartRequiredStatus(this, ea);
         }
      }

      /// <summary>
      /// Fired when the regular installation as well as the product self update process
      /// is installing and a restart is required to complete the installation.
      /// </summary>
      /// <param name="sender">The object which raised the event.</param>
      /// <param name="e">The event arguments.</param>
      protected virtual void Controller_UpdateInstallingRestartRequired(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(Controller_UpdateInstallingRestartRequired), new object[] { sender, e });
            return;
         }
      }

      /// <summary>
      /// Fired when no connection is found after operating system standby.
      /// </summary>
      /// <param name="sender">The object which raised the event.</param>
      /// <param name="e">The event arguments.</param>
      private void OnNoConnectionOnResumeFromSystemStandby(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(OnNoConnectionOnResumeFromSystemStandby), new object[] { sender, e });
            return;
         }

         string message = Strings.WaitingForResumeText;
         string caption = Strings.UpdateManagerTitle;

         MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

         // The downloads are not paused through the controller here. Only the view is marked
         // paused, so the next click on the label takes the resume branch and calls
         // ResumeDownloads.
         this._paused = true;
         this._pauseLabel.Text = Strings.ResumeAllDownloads;
      }

      /// <summary>
      /// Fired when an error occurs.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<ErrorOccurredEventArgs>(Controller_ErrorOccurred), new object[] { sender, e });
            return;
         }

            // The error number is looked up for both the description and the details shown in the
            // dialog.
            ErrorDialog.Show(this, e.Error.ErrorNumber, LocaleManager.GetErrorDescription(e.Error.ErrorNumber), LocaleManager.GetErrorDetails(e.Error.ErrorNumber));
      }

      /// <summary>
      /// Fired when <see cref="P:IUpdateProcessController.ProductCloseRequired"/> is called.
      /// Informs the user and prompts them to shut down the specifed <see cref="ProductCloseRequiredEventArgs.ProductName"/>.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_ProductCloseRequired(object sender, ProductCloseRequiredEventArgs e)
      {
         // The general purpose event handler for all the other handlers for controller events handles the
         // invoke check, but this one handles a different event than the general purpose event handler
         // so we have to handle the invoke check in here.
         if (this.InvokeRequired)
         {
            // BeginInvoke returns without waiting, so the raising thread is not held up while the
            // modal dialog below is open. The other handlers use Invoke and block their caller
            // until the UI thread has run them.
            this.BeginInvoke(new EventHandler<ProductCloseRequiredEventArgs>(Controller_ProductCloseRequired), new object[] { sender, e });
            return;
         }

         // Create the dialog for the product that has to be closed.
         _productRunningForm = new ProductRunningForm(e.ProductName);
         
         // Wire up the cancel event on the form.
         _productRunningForm.UpdateProcessCancelledFromProductRunningForm += new EventHandler<CancelEventArgs>(this.ProductRunningForm_UpdateProcessCancelledFromProductRunningForm);

         // Show the form.
         _productRunningForm.ShowDialog();
         _productRunningForm.UpdateProcessCancelledFromProductRunningForm -= new EventHandler<CancelEventArgs>(this.ProductRunningForm_UpdateProcessCancelledFromProductRunningForm);
         _productRunningForm.Dispose();
      }

      /// <summary>
      /// Fired when the ProductRunningDialog should close.
      /// </summary>
      /// <param name="sender">The object which raised the event.</param>
      /// <param name="e">The event arguments.</param>
      protected virtual void Controller_ProductRunningDialogCloseRequired(object sender, EventArgs e)
      {
         // The general purpose event handler for all the other handlers for controller events handles the 
         // invoke check, but this one handles a different event than the general purpose event handler
         // so we have to handle the invoke check in here.
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<EventArgs>(Controller_ProductRunningDialogCloseRequired), new object[] { sender, e });
            return;
         }

         _productRunningForm.CloseDialog();
      }

      /// <summary>
      /// Fired when a particular update download is cancelled.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloadCancelled(object sender, UpdateEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadCancelled), new object[] { sender, e });
            return;
         }

         // The count never goes below zero, so a cancel for an update that was never counted as
         // downloading cannot disable the label for later downloads.
         _downloadingUpdatesCount--;
         if (_downloadingUpdatesCount < 0)
         {
            _downloadingUpdatesCount = 0;
         }
         this.UpdatePauseLabelStatus();

         this.UpdateDownloadRow(e.Update, Strings.DownloadCancelled, Color.Black);
      }

      /// <summary>
      /// Fired when a particular update installation is cancelled.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateInstallCancelled(object sender, UpdateEventArgs e)
      {
         // The schedule settings are reloaded on every call, so the auto-install choice reflects
         // the current configuration. On a worker thread they load once before marshalling and
         // again on the UI thread.
         _scheduleInfo = new UpdateScheduleInfo().scheduleInfo;
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateInstallCancelled), new object[] { sender, e });
            return;
         }

         // Display that the installation was cancelled.
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
            UpdateInstallRow(e.Update, Strings.InstallationCancelled, Color.Black);
         else
         {
            // In auto-install mode the controller's status map holds one entry per pending update.
            // A cancelled update is dropped, and the application exits once no entry is still
            // false, which includes when the map is empty.
            if (UpdateProcessController.updateInstallingStatus.ContainsKey(e.Update))
            {
               UpdateProcessController.updateInstallingStatus.Remove(e.Update);
            }
            if (!UpdateProcessController.updateInstallingStatus.ContainsValue(false))
            {
                _complete = true;
                System.Windows.Forms.Application.Exit();
            }
         }
      }

      /// <summary>
      /// Fired when the update process is started.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateProcessStarted(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(Controller_UpdateProcessStarted), new object[] { sender, e });
            return;
         }

         _statusLabel.Text = Strings.UpdatesInstallingPleaseWait;
         _okCancelButton.Enabled = true;
         // The window starts hidden, and it is shown here with Cancel enabled once the process
         // begins.
         Show();
      }

      /// <summary>
      /// Fired when the update process is completed.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateProcessCompleted(object sender, UpdateProcessCompletedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateProcessCompletedEventArgs>(Controller_UpdateProcessCompleted), new object[] { sender, e });
            return;
         }
         if (e.AnyFailed)
         {
            _statusLabel.Text = Strings.SomeUpdatesFailedMessage;
         }
         else
         {
            _statusLabel.Text = Strings.InstallationFinishedMessage;
         }

         

         _okCancelButton.Enabled = true;
         _toolTip.SetToolTip(_okCancelButton, Strings.OK);
         _okCancelButton.Image = Resources.Ok_UM_v3;
         _complete = true;
      }

      /// <summary>
      /// Fired when the update process is cancelled.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateProcessCancelled(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler(Controller_UpdateProcessCancelled), new object[] { sender, e });
            return;
         }
         _statusLabel.Text = Strings.UpdateProcessCancelledMessage;
         _okCancelButton.Enabled = true;
         _toolTip.SetToolTip(_okCancelButton, Strings.OK);
         _okCancelButton.Image = Resources.Ok_UM_v3;
         // The cancelled process counts as finished, so OK closes the form for good.
         _complete = true;
      }

      /// <summary>
      /// Fired when a particular update installation begins.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateInstalling(object sender, UpdateEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateInstalling), new object[] { sender, e });
            return;
         }
         // In auto-install mode the install grid is not driven per update.
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
         {
            this.SetInstallRowToProgressBar(e.Update);
            _installingUpdate = e.Update;
            this.MoveInstallRowToCenter(_installingUpdate);
         }
      }

      /// <summary>
      /// Fired when a particular update installation completes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateInstalled(object sender, UpdateStatusEventArgs e)
      {
          _scheduleInfo = new UpdateScheduleInfo().scheduleInfo; 
          if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateStatusEventArgs>(Controller_UpdateInstalled), new object[] { sender, e });
            return;
         }
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
         {
            // An error code of 1603 for this product is caused by a DLL issue related with
            // Microsoft's TLS which must be resolved by restarting the update manager. If the error code is 1603 then automatically
            // restart the update manager
            if ((1603 == e.ErrorCode) && ("{3F58FF7F-0219-48AF-829C-BE8421ECA7ED}" == e.Update.ProductId))
            {
               // The install process should be completed. Install completions calls the code to close
               this._complete = true;
               // The DLL issue with Microsoft's TLS must be addressed by restarting the update manager
               // Display that the Update Manager is required to restart and automatically restart the update manager
               this.RestartUpdateManagerForTLS();
            }
            // The success or failure row is still written after a restart has been requested.
            if (e.Success)
            {
               UpdateInstallRow(e.Update, Strings.InstallationSuccessful, Color.Green);
            }
            else
            {
               // The error code is formatted with the invariant culture so the number reads the
               // same everywhere and can be matched against the error details.
               UpdateInstallRow(e.Update, String.Format(CultureInfo.InvariantCulture, Strings.InstallationFailed, e.ErrorCode.ToString(CultureInfo.InvariantCulture)), Color.Red, e.ErrorCode);
            }
         }
         else
         {
            if (e.Success)
            {
               // A successful install is recorded by replacing the entry with true. Updates not in
               // the map are ignored, and a failed one is dropped so it no longer holds the
               // application open.
               if (UpdateProcessController.updateInstallingStatus.ContainsKey(e.Update))
               {
                  UpdateProcessController.updateInstallingStatus.Remove(e.Update);
                  UpdateProcessController.updateInstallingStatus.Add(e.Update, true);
               }
            }
            else
            {
               if (UpdateProcessController.updateInstallingStatus.ContainsKey(e.Update))
               {
                  UpdateProcessController.updateInstallingStatus.Remove(e.Update);
               }
            }
            // Exits as soon as every remaining update is marked done or the map is empty. Complete
            // lets an open form finish the process on FormClosing, which cancels the exit.
            if (!UpdateProcessController.updateInstallingStatus.ContainsValue(false))
            {
                _complete = true;
                System.Windows.Forms.Application.Exit();               
            }
         }
         // Clearing the installing update makes MoveInstallRowToCenter a no-op until the next
         // install starts.
         if (_installingUpdate == e.Update)
         {
            _installingUpdate = null;
         }
      }

      /// <summary>
      /// Fired when a particular update download is resumed.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloadResumed(object sender, UpdateEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadResumed), new object[] { sender, e });
            return;
         }
         // Start displaying progress of download.
         this.UpdateDownloadRow(e.Update, 0);
      }

      /// <summary>
      /// Fired when a particular update download's progress is updated.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloadProgressUpdated(object sender, UpdateDownloadProgressUpdatedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateDownloadProgressUpdatedEventArgs>(Controller_UpdateDownloadProgressUpdated), new object[] { sender, e });
            return;
         }
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
         {
            // The progress fraction runs from 0 to 1 and is truncated to a whole percent, so 0.456
            // becomes 45. The progress bar range is 0 to 100.
            int percentageComplete = (int)(e.PercentageComplete * 100f);
            this.UpdateDownloadRow(e.Update, percentageComplete);
            _cachedDownloadProgress[e.Update] = percentageComplete;
         }
      }

      /// <summary>
      /// Fired when a particular update download is paused.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloadPaused(object sender, UpdateEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateDownloadPaused), new object[] { sender, e });
            return;
         }
         // Show that the download was paused.
         this.UpdateDownloadRow(e.Update, Strings.Paused, Color.Black);
      }

      /// <summary>
      /// Fired when a particular update starts downloading.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloading(object sender, UpdateEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateEventArgs>(Controller_UpdateDownloading), new object[] { sender, e });
            return;
         }

         // The count rises in both modes, but the pause label and the row are only touched when
         // rows are shown.
         _downloadingUpdatesCount++;
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
         {
            this.UpdatePauseLabelStatus();            
            this.UpdateDownloadRow(e.Update, 0);
         }
      }

      /// <summary>
      /// Fired when a particular update download completes.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_UpdateDownloaded(object sender, UpdateStatusEventArgs e)
      {
          _scheduleInfo = new UpdateScheduleInfo().scheduleInfo; 
          if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateStatusEventArgs>(Controller_UpdateDownloaded), new object[] { sender, e });
            return;
         }
         if (!_scheduleInfo.AutomaticallyInstallUpdates)
         {
            if (e.Success)
            {
               // A successful download moves the update from the download grid into the install
               // queue. A failure keeps the row and shows a clickable error where details exist.
               this.RemoveDownloadRow(e.Update);
               this.AddInstallRow(e.Update, e.Update.Name, Strings.QueuedForInstallation, Color.Black);
            }
            else
            {
               this.UpdateDownloadRow(e.Update, String.Format(CultureInfo.InvariantCulture, Strings.DownloadFailed, e.ErrorCode.ToString(CultureInfo.InvariantCulture)), Color.Red, e.ErrorCode);
            }

            _downloadingUpdatesCount--;
            UpdatePauseLabelStatus();
            // Adding an install row can push the row being installed out of view, so the view is
            // recentred.
            this.MoveInstallRowToCenter(_installingUpdate);
         }
         else
         {
            // In auto-install mode a failed download is removed from the status map so it cannot
            // block the exit condition.
            if (!e.Success)
            {
               if (UpdateProcessController.updateInstallingStatus.ContainsKey(e.Update))
               {
                  UpdateProcessController.updateInstallingStatus.Remove(e.Update);
               }
            }
            _downloadingUpdatesCount--;
         }
      }

      /// <summary>
      /// Fired when a DownloadRateUpdated event fires.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected virtual void Controller_DownloadRateUpdated(object sender, DownloadRateUpdatedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<DownloadRateUpdatedEventArgs>(Controller_DownloadRateUpdated), new object[] { sender, e });
            return;
         }

         double downloadRate = e.DownloadRate;
         // A negative rate is treated as zero and shown as "-". The text below formats
         // e.DownloadRate itself, which is the same value once it is positive.
         if (downloadRate < 0)
         {
            downloadRate = 0;
         }

         StringBuilder downloadRateText = new StringBuilder();
         downloadRateText.Append(Strings.DownloadRate);
         downloadRateText.Append(' ');
         // The speed should be displayed in the highest unit possible, but not exceeding the elapsed time the last speed calculation (i.e. 1 second). This is done in such 
         // a way as to reduce the "flickering" in the display between Bytes and Kilobytes, and Kilobytes and Megabytes.
         if (downloadRate == 0)
         {
            downloadRateText.Append('-');
         }
         else if (downloadRate <= 1024d)
         {
            // Up to 1024 the rate is shown in bytes per second. Up to 1,048,576 it is shown in KB,
            // so 1536 shows as 1.5 KB at the configured format, and above that it is shown in MB.
            downloadRateText.Append(e.DownloadRate.ToString(StringConstants.SpeedDisplayFormat, CultureInfo.InvariantCulture));
            downloadRateText.Append(' ');
            downloadRateText.Append(Strings.BytesPerSecond);
         }
         else if (downloadRate <= 1048576d)
         {
            downloadRateText.Append((e.DownloadRate / 1024d).ToString(StringConstants.SpeedDisplayFormat, CultureInfo.InvariantCulture));
            downloadRateText.Append(' ');
            downloadRateText.Append(Strings.KilobytesPerSecond);
         }
         else
         {
            downloadRateText.Append((e.DownloadRate / 1048576d).ToString(StringConstants.SpeedDisplayFormat, CultureInfo.InvariantCulture));
            downloadRateText.Append(' ');
            downloadRateText.Append(Strings.MegabytesPerSecond);
         }

         // While paused or cancelled the rate cell keeps the zero text written by the pause or
         // cancel handlers, and it stays hidden when updates install automatically.
         if (!_paused && !_cancelled && !_scheduleInfo.AutomaticallyInstallUpdates)
         {
            _downloadStatusGrid.DataRows[0].Cells[0].Value = downloadRateText.ToString();            
         }
      }

      protected virtual void Controller_InstallListPopulated(object sender, UpdateListPopulatedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateListPopulatedEventArgs>(Controller_InstallListPopulated), new object[] { sender, e });
            return;
         }

         // Add all the updates.
         foreach (Update update in e.Updates)
         {
            this.AddInstallRow(update, update.Name, Strings.QueuedForInstallation, Color.Black);
         }
      }

      protected virtual void Controller_DownloadListPopulated(object sender, UpdateListPopulatedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.Invoke(new EventHandler<UpdateListPopulatedEventArgs>(Controller_DownloadListPopulated), new object[] { sender, e });
            return;
         }

         // Add all the updates.
         foreach (Update update in e.Updates)
         {
            this.AddDownloadRow(update, update.Name, Strings.QueuedForDownload, Color.Black);
         }
      }

      protected virtual void Controller_DownloadSizeCalculated(object sender, DownloadSizeCalculatedEventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.BeginInvoke(new EventHandler<DownloadSizeCalculatedEventArgs>(Controller_DownloadSizeCalculated), new object[] { sender, e });
            return;
         }

         // This adds up per-event increments, so each DownloadSize must be a delta, not a running
         // total. Since this handler is queued with BeginInvoke, the increments are applied in the
         // order they were posted.
         _downloadSize += e.DownloadSize;

         // The units depend on the total. Under 1 MiB both figures are in KB, for example a total
         // of 800,000 bytes shows as 781 KB. Otherwise the running figure stays in KB until it
         // passes 1 MiB, then both figures are in MB. Integer division truncates, so 1,572,864
         // bytes shows as 1 MB.
         if (0 == e.TotalDownloadSize / 1048576L)
         {
            this._downloadStatusLabel.Text = string.Format(CultureInfo.InvariantCulture, Strings.DownloadSizeStatus1, _downloadSize / 1024L, e.TotalDownloadSize / 1024L);
         }
         else if (0 == _downloadSize / 1048576L)
         {
            this._downloadStatusLabel.Text = string.Format(CultureInfo.InvariantCulture, Strings.DownloadSizeStatus2, _downloadSize / 1024L, e.TotalDownloadSize / 1048576L);
         }
         else
         {
            this._downloadStatusLabel.Text = string.Format(CultureInfo.InvariantCulture, Strings.DownloadSizeStatus3, _downloadSize / 1048576L, e.TotalDownloadSize / 1048576L);
         }
      }

      protected virtual void Controller_RestartRequired(object sender, EventArgs e)
      {
         if (this.InvokeRequired)
         {
            this.BeginInvoke(new EventHandler<EventArgs>(Controller_RestartRequired), new object[] { sender, e });
            return;
         }

         // Only hides the window; the process keeps running.
         this.Hide();
      }
      #endregion



      #region event handlers
      /// <summary>
      /// Fired when the form is first shown.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void UpdateProcessView_Shown(object sender, EventArgs e)
      {
         // Create a background thread to update the progress bar as download progress changes. Note that I am fully aware 
         // that this is suboptimal and ugly. Unfortunately it appears that we are encountering a known 
         //bug in the Grid where the IntegerUpDown element 
         //(the inner element in the UndoableIntegerUpDownElement in the ProgressBar cell editor) does not perform its Update()/Refresh()   
         // according to the settings found in its UpdateOrRefreshDelay and UpdateOrRefreshMaxDelay properties.
         _progressBarRefreshThread = new Thread(RefreshProgressBars);
         // As a background thread it does not keep the process alive once the UI exits, and the
         // lower priority keeps repaint requests behind real work.
         _progressBarRefreshThread.Name = "Progress Bar Refresh Thread";
         _progressBarRefreshThread.Priority = ThreadPriority.BelowNormal;
         _progressBarRefreshThread.IsBackground = true;
         _progressBarRefreshThread.Start();
      }

      /// <summary>
      /// Fired when the form is about to close.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void UpdateProcessView_FormClosing(object sender, FormClosingEventArgs e)
      {
         // When the process is complete, finish up; otherwise hide the form to the notification area.
         if (_complete)
         {
            // Close is cancelled even when complete, so the form is only hidden here and never
            // disposed by this path. Finishing is handed to the controller after the refresh
            // thread stops, and the events are unwired last so nothing repaints a hidden form.
            Hide();
            _progressBarRefreshThread.Abort();
            _controller.Complete();
            e.Cancel = true;
            UnsubscribeFromControllerEvents();
         }
         else
         {
            // An unfinished process must keep running, so closing only hides the window and shows
            // the tray icon with a five-second balloon.
            e.Cancel = true;
            Visible = false;
            notifyIconUM.Visible = true;
            notifyIconUM.ShowBalloonTip(5000, Strings.UpdateManagerTitle, Strings.BalloonTooltipText, ToolTipIcon.Info);
         }
      }

      /// <summary>
      /// Fired when the form is resized.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void UpdateProcessView_SizeChanged(object sender, EventArgs e)
      {
         this.UpdateGridColumnWidths();
      }

      /// <summary>
      /// Fired when the pause link label is clicked.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _pauseLabel_Click(object sender, EventArgs e)
      {
         if (!_paused)
         {
            this._pauseLabel.Text = Strings.ResumeAllDownloads;
            _controller.PauseDownloads();
            // The rate cell is set to zero now, and further rate events leave it alone while
            // paused.
            _paused = true;

            StringBuilder pausedDownloadRateText = new StringBuilder();
            pausedDownloadRateText.Append(Strings.DownloadRate);
            pausedDownloadRateText.Append(" 0");
            _downloadStatusGrid.DataRows[0].Cells[0].Value = pausedDownloadRateText.ToString();
         }
         else
         {
            this._pauseLabel.Text = Strings.PauseAllDownloads;
            _controller.ResumeDownloads();
            _paused = false;
         }         
      }

      /// <summary>
      /// Fired when an error link label is clicked. Shows the error details.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void ErrorLinkLabel_Click(object sender, EventArgs e)
      {
         if (InvokeRequired)
         {
            Invoke(new EventHandler<ErrorOccurredEventArgs>(ErrorLinkLabel_Click), new object[] { sender, e });
            return;
         }
         if (sender != null)
         {
            // Only labels registered by UpdateRow are in the map. Any other sender would throw
            // KeyNotFoundException.
            int errorCode = _linkLabelToErrorCode[sender as LinkLabel];
            string errorDescription = LocaleManager.GetErrorDescription(errorCode);
            string errorDetails = LocaleManager.GetErrorDetails(errorCode);
            ErrorDialog.Show(this, errorCode, errorDescription, errorDetails);
         }
      }

      /// <summary>
      /// Closes the form when the process is complete, otherwise cancels the update process.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void _okCancelButton_Click(object sender, EventArgs e)
      {
         if (_complete)
         {
             //Close the Update Manager UI screen
             Close();
         }
         else
         {
            // The button and the pause label are disabled before cancelling, so a second click
            // cannot cancel twice or resume mid-cancel.
            this._okCancelButton.Enabled = false;
            _pauseLabel.Enabled = false;
            _controller.Cancel();
            // Cancelled stops later rate events from overwriting the zero rate.
            _cancelled = true;

            StringBuilder pausedDownloadRateText = new StringBuilder();
            pausedDownloadRateText.Append(Strings.DownloadRate);
            pausedDownloadRateText.Append(" 0");
            _downloadStatusGrid.DataRows[0].Cells[0].Value = pausedDownloadRateText.ToString();
         }
      }

      /// <summary>
      /// Fired when the notification icon is double-clicked.
      /// Brings the form back.
      /// </summary>
      /// <param name="sender">notifyIconUM</param>
      /// <param name="e"></param>
      private void notifyIconUM_DoubleClick(object sender, EventArgs e)
      {
         Visible = true;
         // Restoring the window also hides the tray icon, so only one of them is visible at a
         // time.
         notifyIconUM.Visible = false;
      }

      /// <summary>
      /// Updates the pause link label.
      /// The label is enabled if at least 
      /// one download is currently in progress.
      /// </summary>
      protected virtual void UpdatePauseLabelStatus()
      {
         // The label is enabled exactly when the downloading count is positive.
         if (_downloadingUpdatesCount > 0)
         {
            this._pauseLabel.Enabled = true;
         }
         else
         {
            this._pauseLabel.Enabled = false;
         }
      }

      /// <summary>
      /// Adds an install row to the install grid.
      /// </summary>
      /// <param name="update">The install Update whose ID should be associated with this row.</param>
      /// <param name="title">The title of the update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      protected virtual void AddInstallRow(Update update, string title, string status, Color statusColor)
      {
         if (null == title)
         {
            throw new ArgumentNullException("title");
         }
         if (null == status)
         {
            throw new ArgumentNullException("status");
         }

         DataRow dataRow = _installStatusGrid.DataRows.AddNew();
         dataRow.Cells[0].Value = title;
         dataRow.Cells[1].Value = status;
         dataRow.Cells[1].ForeColor = statusColor;         
         dataRow.HotVisualStyle.OverrideUIStyle = true;
         dataRow.ReadOnly = true;
         dataRow.EndEdit();

         // Add throws if the same update is added twice, so each update gets exactly one install
         // row.
         _updateToInstallRowMap.Add(update, dataRow);
      }

      /// <summary>
      /// Updates an install row in the install grid.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      protected virtual void UpdateInstallRow(Update update, string status, Color statusColor)
      {
         // The indexer throws for an update that has no install row.
         DataRow dataRow = _updateToInstallRowMap[update];
         dataRow.BeginEdit();
         if (dataRow.Cells[1].CellViewerManager != null)
         {
            // Dropping the viewer turns a progress-bar cell back into plain text.
            dataRow.Cells[1].CellViewerManager = null;
         }
         dataRow.Cells[1].Value = status;
         dataRow.Cells[1].ForeColor = statusColor;
         dataRow.EndEdit();
      }

      /// <summary>
      /// Updates an install row in the install grid and includes URL details for error conditions.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      /// <param name="errorCode">The error code associated with the status - includes URL details in the failure state.</param>
      protected virtual void UpdateInstallRow(Update update, string status, Color statusColor, int errorCode)
      {
         DataRow dataRow = _updateToInstallRowMap[update];
         this.UpdateRow(dataRow, update, status, statusColor, errorCode);
      }

      /// <summary>
      /// Mutatates an install row so that its second cell contains marquee progress bar instead of text.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      protected virtual void SetInstallRowToProgressBar(Update update)
      {
         DataRow dataRow = _updateToInstallRowMap[update];
         dataRow.BeginEdit();
         // A marquee bar shows activity without a percentage, and it is created only if the cell
         // has no viewer yet.
         if (dataRow.Cells[1].CellViewerManager == null)
         {
            ProgressBar progressBar = new ProgressBar();
            progressBar.Style = ProgressBarStyle.Marquee;
            dataRow.Cells[1].CellViewerManager = new CellViewerManager(progressBar, string.Empty);
         }
         dataRow.EndEdit();
      }
      

      /// <summary>
      /// Moves an install row into the center of the view.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      protected virtual void MoveInstallRowToCenter(Update update)
      {
         if (update == null)
         {   // If there is no update, there is no row to move.
            return;
         }

         int viewHeight = _installStatusGrid.Height;
         // Row height is read from the first data row, so this needs at least one install row.
         // With a grid 167 high and rows 20 high, visibleRows is 8 and half of it is 4.
         int rowHeight = _installStatusGrid.DataRows[0].Height;
         int visibleRows = viewHeight / rowHeight;

         // Example with 20 rows and half a view of 4: indexes 0 to 3 scroll to the top, indexes 15
         // to 19 scroll to the bottom, and index 10 gives a top row of 6. That puts row 10 about
         // halfway down the view.
         DataRow dataRow = _updateToInstallRowMap[update];

         // If row is first half of list
         if (visibleRows / 2 > dataRow.Index)
         {
            // Rows in the first half-view cannot sit in the middle, so the view is pinned to the
            // top.
            _installStatusGrid.Scroll(ScrollDirection.Top);
            return;
         }

         // If row is second half of list
         if (_installStatusGrid.DataRows.Count - 1 - visibleRows / 2 <= dataRow.Index)
         {
            // Rows within half a view of the end cannot be centred either, so the view is pinned
            // to the bottom.
            _installStatusGrid.Scroll(ScrollDirection.Bottom);
            return;
         }

         // If row is in middle of list
         int topMostRow = dataRow.Index - visibleRows / 2;

         // Scrolling down ensures that the current row is visible and at the bottom of the visible grid
         _installStatusGrid.Scroll(ScrollDirection.Bottom);

         // Select row ensures its in view
         _installStatusGrid.DataRows[topMostRow].BringIntoView();
      }

      /// <summary>
      /// Adds a download row to the download grid.
      /// </summary>
      /// <param name="update">The download Update whose ID should be associated with this row.</param>
      /// <param name="title">The title of the update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      protected virtual void AddDownloadRow(Update update, string title, string status, Color statusColor)
      {
         if (null == title)
         {
            throw new ArgumentNullException("title");
         }
         if (null == status)
         {
            throw new ArgumentNullException("status");
         }

         DataRow dataRow = _downloadStatusGrid.DataRows.AddNew();
         dataRow.Cells[0].Value = title;
         dataRow.Cells[1].Value = status;                                            
         dataRow.Cells[1].ForeColor = statusColor;
         dataRow.HotVisualStyle.OverrideUIStyle = true;
         dataRow.ReadOnly = true;
         dataRow.EndEdit();

         // Same rule as the install map: one row per update, and a duplicate throws.
         _updateToDownloadRowMap.Add(update, dataRow);
      }

      /// <summary>
      /// Removes a download row from the download grid.
      /// </summary>
      protected virtual void RemoveDownloadRow(Update update)
      {
         DataRow dataRow = _updateToDownloadRowMap[update];
         // The row leaves the grid, and the map entry is kept.
         _downloadStatusGrid.DataRows.Remove(dataRow);
      }

      /// <summary>
      /// Updates a download row in the download grid.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      protected virtual void UpdateDownloadRow(Update update, string status, Color statusColor)
      {
         DataRow dataRow = _updateToDownloadRowMap[update];
         dataRow.BeginEdit();
         if (dataRow.Cells[1].CellViewerManager != null)
         {
            dataRow.Cells[1].CellViewerManager = null;
         }
         dataRow.Cells[1].Value = status;
         dataRow.Cells[1].ForeColor = statusColor;
         dataRow.EndEdit();
      }

      /// <summary>
      /// Updates a download row in the download grid and includes URL details for error conditions.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      /// <param name="errorCode">The error code associated with the status - includes URL details in the failure state.</param>
      protected virtual void UpdateDownloadRow(Update update, string status, Color statusColor, int errorCode)
      {
         DataRow row = _updateToDownloadRowMap[update];
         this.UpdateRow(row, update, status, statusColor, errorCode);
      }

      /// <summary>
      /// Updates a row in the respective download/install grid and includes URL details for error conditions.
      /// </summary>
      /// <param name="row">The row to be updated.</param>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="status">The status of the update to be displayed in the grid.</param>
      /// <param name="statusColor">The color of the status text.</param>
      /// <param name="errorCode">The error code associated with the status - includes URL details in the failure state.</param>
      protected virtual void UpdateRow(DataRow row, Update update, string status, Color statusColor, int errorCode)
      {            
         row.BeginEdit();
         // A clickable label is used only for red (failure) statuses whose error details exist and
         // are not the not-found text. Anything else is plain text with any earlier viewer or
         // editor removed.
         if (Color.Red != statusColor || string.IsNullOrEmpty(LocaleManager.GetErrorDetails(errorCode))
         || Strings.ErrorDetailsNotFoundText == LocaleManager.GetErrorDetails(errorCode))
         {
            if (row.Cells[1].CellViewerManager != null || row.Cells[1].CellEditorManager != null)
            {
               row.Cells[1].CellViewerManager = null;
               row.Cells[1].CellEditorManager = null;
            }
            row.Cells[1].Value = status;
         }
         else
         {
            LinkLabel linkLabel = new LinkLabel();
            linkLabel.Enabled = true;
            linkLabel.TextAlign = ContentAlignment.MiddleCenter;
            linkLabel.Text = status;
            linkLabel.LinkColor = statusColor;
            linkLabel.Click += new EventHandler(this.ErrorLinkLabel_Click);
            CellViewerManager linkViewerManager = new CellViewerManager(linkLabel, string.Empty);
            CellEditorManager linkEditorManager = new CellEditorManager(linkLabel, string.Empty, true, true);
            row.Cells[1].CellEditorManager = linkEditorManager;
            row.Cells[1].CellViewerManager = linkViewerManager;
            // Each new label is keyed to its error code. A row that fails again gets a new label
            // and a new map entry.
            _linkLabelToErrorCode[linkLabel] = errorCode;
         }
         row.Cells[1].ForeColor = statusColor;
         // The row is made editable so the editor can pass clicks to the link label.
         row.ReadOnly = false;            
         row.EndEdit();
      }

      /// <summary>
      /// Mutatates a download row so that its second cell contains progress update instead of text.
      /// </summary>
      /// <param name="update">The update to be displayed in the grid.</param>
      /// <param name="progress">The current download progress percentage.</param>
      protected virtual void UpdateDownloadRow(Update update, int progress)
      {
         DataRow dataRow = _updateToDownloadRowMap[update];
         dataRow.BeginEdit();            

         // The progress bar is created once per row. Later calls only set the value, and the text
         // status methods remove the bar again.
         if (dataRow.Cells[1].CellViewerManager == null)
         {

            ProgressBar progressBar = new ProgressBar();
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            dataRow.Cells[1].CellViewerManager = new CellViewerManager(progressBar, "0");           
            
         }
         dataRow.Cells[1].Value = progress;
         
         dataRow.EndEdit();
      }

      /// <summary>
      /// Invalidates regular rows in the grids so as to repaint all of their cells tied to Progress Bars.
      /// Note that this is a temporary workaround for a bug in the Xceed grid where 
      /// cells containing ProgressBar controls do not refresh with frequency attempted/desired.
      /// </summary>
      protected virtual void RefreshProgressBars()
      {
         System.Windows.Forms.MethodInvoker invokeMethod = null;
         while (true)
         {
            if (invokeMethod == null)
            {
               invokeMethod = new System.Windows.Forms.MethodInvoker(RedrawAllRows);
            }
            // This posts a repaint to the UI thread about 30 times a second (every 33 ms).
            // BeginInvoke needs a live window handle, so the loop is only started from Shown. It
            // is a background thread and is stopped with Abort when the process completes.
            this.BeginInvoke(invokeMethod);
            Thread.Sleep(33);
         }
      }

      /// <summary>
      /// Method which causes Interface Update function to refresh it's gridcontrols.
      /// </summary>
      private void RedrawAllRows()
      {
         // Invalidating the whole grid repaints every progress-bar cell, since those cells do not
         // refresh on their own.
         _downloadStatusGrid.Invalidate();
         _installStatusGrid.Invalidate();
      }
       #endregion

      private void ProductRunningForm_UpdateProcessCancelledFromProductRunningForm(object sender, CancelEventArgs e)
      {
         // Cancel set on the args means the user chose to cancel from the product-running dialog.
         if (e.Cancel)
         {
            _cancelled = true;
            _controller.CancelFromProductRunningForm();

            StringBuilder pausedDownloadRateText = new StringBuilder();
            pausedDownloadRateText.Append(Strings.DownloadRate);
            pausedDownloadRateText.Append(" 0");
            _downloadStatusGrid.DataRows[0].Cells[0].Value = pausedDownloadRateText.ToString();
         }
      }

      private void RestartUpdateManagerForTLS()
      {
         // Display that the Update Manager is required to restart and automatically restart the update manager
         string message = Strings.UpdateManagerRestartForTLS;
         string caption = Strings.UpdateManagerTitle;

         // The message is shown before the relaunch so the user sees it before the processes are
         // killed.
         MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
         ProcessStartInfo prStartInfo = new ProcessStartInfo();
         prStartInfo.Arguments = StringConstants.ArgumentsAndParameters + Application.ExecutablePath +
            StringConstants.StandaloneToolsArgument;
         prStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
         prStartInfo.CreateNoWindow = true;
         prStartInfo.FileName = StringConstants.CmdToolName;
         // A helper process is started through the command tool with this executable's path, and
         // that helper performs the relaunch.
         Process.Start(prStartInfo);
         
         Process[] processList = Process.GetProcesses();
         foreach (Process process in processList)
         {
             // Every process with the Update Manager name is killed, and this process can be one
             // of them, so code after the loop may never run.
             if (StringConstants.UpdateManagerProcessName == process.ProcessName)
             {
                 process.Kill();               
             }
         }
         // Exits in case this process was not among those killed.
         Application.Exit();
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         // The components container owns the tray icon and the tooltip, so disposing it removes
         // the tray icon.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateProcessView));
         this._statusLabel = new System.Windows.Forms.Label();
         this._splitContainer = new System.Windows.Forms.SplitContainer();
         this._downloadStatusBox = new System.Windows.Forms.GroupBox();
         this._downloadStatusGrid = new Xceed.Grid.GridControl();
         this._downloadDataRowTemplate = new Xceed.Grid.DataRow();
         this._downloadGroupByRow = new Xceed.Grid.GroupByRow();
         this._downloadColumnManagerRow = new Xceed.Grid.ColumnManagerRow();
         this._installStatusBox = new System.Windows.Forms.GroupBox();
         this._installStatusGrid = new Xceed.Grid.GridControl();
         this._installDataRowTemplate = new Xceed.Grid.DataRow();
         this._installGroupByRow = new Xceed.Grid.GroupByRow();
         this._installColumnManagerRow = new Xceed.Grid.ColumnManagerRow();
         this._lineGroupBox = new System.Windows.Forms.GroupBox();
         this._updateManagerLabel = new System.Windows.Forms.Label();
         this._okCancelButton = new System.Windows.Forms.Button();
         this.notifyIconUM = new System.Windows.Forms.NotifyIcon(this.components);
         this._downloadStatusLabel = new System.Windows.Forms.Label();
         this._toolTip = new System.Windows.Forms.ToolTip(this.components);
         ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
         this._splitContainer.Panel1.SuspendLayout();
         this._splitContainer.Panel2.SuspendLayout();
         this._splitContainer.SuspendLayout();
         this._downloadStatusBox.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._downloadStatusGrid)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this._downloadDataRowTemplate)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this._downloadColumnManagerRow)).BeginInit();
         this._installStatusBox.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._installStatusGrid)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this._installDataRowTemplate)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this._installColumnManagerRow)).BeginInit();
         this.SuspendLayout();
         // 
         // _statusLabel
         // 
         this._statusLabel.AutoSize = true;
         this._statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this._statusLabel.Location = new System.Drawing.Point(16, 11);
         this._statusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
         this._statusLabel.Name = "_statusLabel";
         this._statusLabel.Size = new System.Drawing.Size(0, 20);
         this._statusLabel.TabIndex = 0;
         // 
         // _splitContainer
         // 
         this._splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this._splitContainer.Location = new System.Drawing.Point(16, 64);
         this._splitContainer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._splitContainer.Name = "_splitContainer";
         this._splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
         // 
         // _splitContainer.Panel1
         // 
         this._splitContainer.Panel1.Controls.Add(this._downloadStatusBox);
         // 
         // _splitContainer.Panel2
         // 
         this._splitContainer.Panel2.Controls.Add(this._installStatusBox);
         this._splitContainer.Size = new System.Drawing.Size(907, 448);
         this._splitContainer.SplitterDistance = 253;
         this._splitContainer.SplitterWidth = 5;
         this._splitContainer.TabIndex = 97;
         // 
         // _downloadStatusBox
         // 
         this._downloadStatusBox.Controls.Add(this._downloadStatusGrid);
         this._downloadStatusBox.Dock = System.Windows.Forms.DockStyle.Fill;
         this._downloadStatusBox.ForeColor = System.Drawing.Color.Blue;
         this._downloadStatusBox.Location = new System.Drawing.Point(0, 0);
         this._downloadStatusBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._downloadStatusBox.Name = "_downloadStatusBox";
         this._downloadStatusBox.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._downloadStatusBox.Size = new System.Drawing.Size(907, 253);
         this._downloadStatusBox.TabIndex = 0;
         this._downloadStatusBox.TabStop = false;
         this._downloadStatusBox.Text = "Action";
         // 
         // _downloadStatusGrid
         // 
         this._downloadStatusGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this._downloadStatusGrid.DataRowTemplate = this._downloadDataRowTemplate;
         this._downloadStatusGrid.Dock = System.Windows.Forms.DockStyle.Fill;
         this._downloadStatusGrid.FixedColumnSplitter.Visible = false;
         this._downloadStatusGrid.FixedHeaderRows.Add(this._downloadGroupByRow);
         this._downloadStatusGrid.FixedHeaderRows.Add(this._downloadColumnManagerRow);
         this._downloadStatusGrid.GridLineBackColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.GridLineColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.InactiveSelectionBackColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.InactiveSelectionForeColor = System.Drawing.SystemColors.WindowText;
         this._downloadStatusGrid.Location = new System.Drawing.Point(4, 19);
         this._downloadStatusGrid.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._downloadStatusGrid.Name = "_downloadStatusGrid";
         this._downloadStatusGrid.ReadOnly = false;
         this._downloadStatusGrid.RowSelectorPane.Visible = false;
         this._downloadStatusGrid.ScrollBars = Xceed.Grid.GridScrollBars.Vertical;
         this._downloadStatusGrid.SelectionBackColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.SelectionForeColor = System.Drawing.SystemColors.WindowText;
         this._downloadStatusGrid.SelectionMode = System.Windows.Forms.SelectionMode.None;
         this._downloadStatusGrid.SelectionVisualStyle.BackColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.SelectionVisualStyle.ForeColor = System.Drawing.SystemColors.WindowText;
         this._downloadStatusGrid.ShowFocusRectangle = false;
         this._downloadStatusGrid.ShowTreeLines = false;
         this._downloadStatusGrid.SingleClickEdit = true;
         this._downloadStatusGrid.Size = new System.Drawing.Size(899, 230);
         this._downloadStatusGrid.TabIndex = 99;
         this._downloadStatusGrid.TabStop = false;
         this._downloadStatusGrid.TreeLineColor = System.Drawing.SystemColors.Window;
         this._downloadStatusGrid.UIVirtualizationMode = Xceed.Grid.UIVirtualizationMode.Rows;
         // 
         // _downloadGroupByRow
         // 
         this._downloadGroupByRow.Visible = false;
         // 
         // _downloadColumnManagerRow
         // 
         this._downloadColumnManagerRow.Visible = false;
         // 
         // _installStatusBox
         // 
         this._installStatusBox.Controls.Add(this._installStatusGrid);
         this._installStatusBox.Dock = System.Windows.Forms.DockStyle.Fill;
         this._installStatusBox.ForeColor = System.Drawing.Color.Blue;
         this._installStatusBox.Location = new System.Drawing.Point(0, 0);
         this._installStatusBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._installStatusBox.Name = "_installStatusBox";
         this._installStatusBox.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._installStatusBox.Size = new System.Drawing.Size(907, 190);
         this._installStatusBox.TabIndex = 0;
         this._installStatusBox.TabStop = false;
         this._installStatusBox.Text = "Status";
         // 
         // _installStatusGrid
         // 
         this._installStatusGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this._installStatusGrid.DataRowTemplate = this._installDataRowTemplate;
         this._installStatusGrid.Dock = System.Windows.Forms.DockStyle.Fill;
         this._installStatusGrid.FixedColumnSplitter.Visible = false;
         this._installStatusGrid.FixedHeaderRows.Add(this._installGroupByRow);
         this._installStatusGrid.FixedHeaderRows.Add(this._installColumnManagerRow);
         this._installStatusGrid.GridLineBackColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.GridLineColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.InactiveSelectionBackColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.InactiveSelectionForeColor = System.Drawing.SystemColors.WindowText;
         this._installStatusGrid.Location = new System.Drawing.Point(4, 19);
         this._installStatusGrid.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._installStatusGrid.Name = "_installStatusGrid";
         this._installStatusGrid.ReadOnly = true;
         this._installStatusGrid.RowSelectorPane.Visible = false;
         this._installStatusGrid.ScrollBars = Xceed.Grid.GridScrollBars.Vertical;
         this._installStatusGrid.SelectionBackColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.SelectionForeColor = System.Drawing.SystemColors.WindowText;
         this._installStatusGrid.SelectionMode = System.Windows.Forms.SelectionMode.None;
         this._installStatusGrid.SelectionVisualStyle.BackColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.SelectionVisualStyle.ForeColor = System.Drawing.SystemColors.WindowText;
         this._installStatusGrid.ShowFocusRectangle = false;
         this._installStatusGrid.ShowTreeLines = false;
         this._installStatusGrid.SingleClickEdit = true;
         this._installStatusGrid.Size = new System.Drawing.Size(899, 167);
         this._installStatusGrid.TabIndex = 99;
         this._installStatusGrid.TabStop = false;
         this._installStatusGrid.TreeLineColor = System.Drawing.SystemColors.Window;
         this._installStatusGrid.UIVirtualizationMode = Xceed.Grid.UIVirtualizationMode.Rows;
         // 
         // _installGroupByRow
         // 
         this._installGroupByRow.Visible = false;
         // 
         // _installColumnManagerRow
         // 
         this._installColumnManagerRow.Visible = false;
         // 
         // _lineGroupBox
         // 
         this._lineGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this._lineGroupBox.Location = new System.Drawing.Point(256, 535);
         this._lineGroupBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._lineGroupBox.Name = "_lineGroupBox";
         this._lineGroupBox.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._lineGroupBox.Size = new System.Drawing.Size(667, 12);
         this._lineGroupBox.TabIndex = 8;
         this._lineGroupBox.TabStop = false;
         // 
         // _updateManagerLabel
         // 
         this._updateManagerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this._updateManagerLabel.AutoSize = true;
         this._updateManagerLabel.ForeColor = System.Drawing.SystemColors.ControlDark;
         this._updateManagerLabel.Location = new System.Drawing.Point(16, 535);
         this._updateManagerLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
         this._updateManagerLabel.Name = "_updateManagerLabel";
         this._updateManagerLabel.Size = new System.Drawing.Size(222, 17);
         this._updateManagerLabel.TabIndex = 9;
         this._updateManagerLabel.Text = "Update Manager";
         // 
         // _okCancelButton
         // 
         this._okCancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
         this._okCancelButton.BackColor = System.Drawing.Color.Transparent;
         this._okCancelButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
         this._okCancelButton.Enabled = false;
         this._okCancelButton.FlatAppearance.BorderSize = 0;
         this._okCancelButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
         this._okCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
         this._okCancelButton.Image = Resources.Cancel_UM;
         this._okCancelButton.Location = new System.Drawing.Point(437, 553);
         this._okCancelButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this._okCancelButton.Name = "_okCancelButton";
         this._okCancelButton.Size = new System.Drawing.Size(64, 59);
         this._okCancelButton.TabIndex = 0;
         this._okCancelButton.UseVisualStyleBackColor = false;
         this._okCancelButton.Click += new System.EventHandler(this._okCancelButton_Click);
         // 
         // notifyIconUM
         // 
         this.notifyIconUM.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
         this.notifyIconUM.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconUM.Icon")));
         this.notifyIconUM.DoubleClick += new System.EventHandler(this.notifyIconUM_DoubleClick);
         // 
         // _downloadStatusLabel
         // 
         this._downloadStatusLabel.AutoSize = true;
         this._downloadStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this._downloadStatusLabel.Location = new System.Drawing.Point(16, 39);
         this._downloadStatusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
         this._downloadStatusLabel.Name = "_downloadStatusLabel";
         this._downloadStatusLabel.Size = new System.Drawing.Size(0, 20);
         this._downloadStatusLabel.TabIndex = 98;
         // 
         // _toolTip
         // 
         this._toolTip.AutomaticDelay = 250;
         this._toolTip.AutoPopDelay = 10000;
         this._toolTip.InitialDelay = 250;
         this._toolTip.IsBalloon = true;
         this._toolTip.ReshowDelay = 50;
         // 
         // UpdateProcessView
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackColor = System.Drawing.SystemColors.Window;
         this.ClientSize = new System.Drawing.Size(939, 618);
         this.Controls.Add(this._downloadStatusLabel);
         this.Controls.Add(this._okCancelButton);
         this.Controls.Add(this._updateManagerLabel);
         this.Controls.Add(this._lineGroupBox);
         this.Controls.Add(this._splitContainer);
         this.Controls.Add(this._statusLabel);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
         this.MinimumSize = new System.Drawing.Size(954, 654);
         this.Name = "UpdateProcessView";
         this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
         this.Text = "UpdateProcessView";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateProcessView_FormClosing);
         this.Shown += new System.EventHandler(this.UpdateProcessView_Shown);
         this.SizeChanged += new System.EventHandler(this.UpdateProcessView_SizeChanged);
         this._splitContainer.Panel1.ResumeLayout(false);
         this._splitContainer.Panel2.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
         this._splitContainer.ResumeLayout(false);
         this._downloadStatusBox.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._downloadStatusGrid)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this._downloadDataRowTemplate)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this._downloadColumnManagerRow)).EndInit();
         this._installStatusBox.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._installStatusGrid)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this._installDataRowTemplate)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this._installColumnManagerRow)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }
      #endregion
   }
}
