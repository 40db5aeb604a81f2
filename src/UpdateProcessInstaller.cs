/*
 * Installs a single update. InstallUpdate first waits for the product to close and locks it, which
 * a CES self-update skips. It then gets an installer from GetInstaller and checks the Authenticode
 * signature and signer name for PriorityOne and PriorityTwo updates. Finally it runs the
 * installer, may prompt for a system restart, and unlocks the product. While LockProduct polls,
 * the ProductCloseRequired, ProductRunningDialogCloseRequired and RestartRequired events let
 * listeners react, and a listener may set Cancel from another thread. For that reason Cancel and
 * the handler fields share one lock. Other members pass self-update steps to the installer or
 * write installation history and server logs.
 */
using Torlalor.UpdateManager.Errors;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Torlalor.UpdateManager.UpdateProcess
{
    class UpdateProcessInstaller : EventPublisher<UpdateProcessControllerEvent>, IUpdateProcessInstaller
    {
        #region Private Members

        /// <summary>
        /// Guards _cancel and the three handler fields. Cancel is read by the thread that polls in
        /// LockProduct while another thread may set it, so every access goes through this lock.
        /// </summary>
        private object m_lockObject;

        protected Update _update;
        protected EventHandler<ProductCloseRequiredEventArgs> _productCloseRequired;
        protected EventHandler<EventArgs> _productRunningDialogCloseRequired;
        protected EventHandler<EventArgs> _restartrequired;
        protected bool _cancel;
        /// <summary>
        /// Replaced with a new instance on every WriteInstallationLogsOnServer call.
        /// </summary>
        protected UpdateManagerInstallationLogs _umInstallationLog;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// Setting this to true ends LockProduct's waits early. LockProduct then returns false and
        /// InstallUpdate records UpdateResult.Fail without running the installer.
        /// </summary>
        public bool Cancel
        {
            get
            {
                lock (m_lockObject)
                {
                    return _cancel;
                }
            }
            set
            {
                lock (m_lockObject)
                {
                    _cancel = value;
                }
            }
        }

        #endregion Properties

        #region Methods

        #region Constructors

        public UpdateProcessInstaller(Update update)
            : base()
        {
            m_lockObject = new object();

            _update = update;
            // Until InstallUpdate assigns a result, UpdateResult holds Int32.MinValue cast to the
            // enum. If GetInstaller returns null, that is the value InstallUpdate returns.
            _update.UpdateResult = (UpdateResult)Int32.MinValue;
        }

        #endregion Constructors

        #region Events

        /// <summary>Event raised when product that needs to be updated needs to be closed, otherwise the update can't continue.</summary>
        public event EventHandler<ProductCloseRequiredEventArgs> ProductCloseRequired
        {
            add
            {
                lock (m_lockObject)
                {
                    _productCloseRequired += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    _productCloseRequired -= value;
                }
            }
        }

        /// <summary>
        /// Event raised when product running dialog needs to be closed as product has closed. Should be only used
        /// with event when product needs to be closed and update can't continue until it is closed. 
        /// </summary>
        public event EventHandler<EventArgs> ProductRunningDialogCloseRequired
        {
            add
            {
                lock (m_lockObject)
                {
                    _productRunningDialogCloseRequired += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    _productRunningDialogCloseRequired -= value;
                }
            }
        }

        /// <summary>Event raised when system restart is required after certain update is installed.</summary>
        public event EventHandler<EventArgs> RestartRequired
        {
            add
            {
                lock (m_lockObject)
                {
                    _restartrequired += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    _restartrequired -= value;
                }
            }
        }

        #endregion Events

        /// <summary>
        /// Returns _update.UpdateResult. An ErrorException passes through unchanged, and any other
        /// exception is wrapped in an ErrorException with InstallError. A lock taken by LockProduct
        /// is released on the normal path, or in finally if an exception stops the install.
        /// </summary>
        public UpdateResult InstallUpdate()
        {
            int returnCode = 0;
            bool locked = false;

            try
            {
                var canInstall = false;

                // A CES self-update skips LockProduct, so there is no wait for the product to
                // close and nothing to unlock afterwards.
                if (UpdateType.SelfUpdate == _update.Type && ProductTypes.CES == _update.Product)
                {
                    canInstall = true;
                }
                else
                {
                    canInstall = LockProduct();
                    // Records whether this call actually took the lock, so that only such a lock
                    // is released.
                    locked = canInstall;
                }

                if (canInstall)
                {
                    using (IUpdateInstaller installer = GetInstaller())
                    {
                        _update.OnInstalling();

                        // The version is read from the primary file before the installer runs.
                        _update.VersionToBeInstalled = GetProductVersion();
                        // This value is passed by value and any non-zero value makes
                        // WinVerifyTrustWithPolicy run the embedded-signature check. With 0 it
                        // would skip that check and go straight to the certificate subject test.
                        UInt32 trustError = 1;
                        // The directory and file name are joined by plain concatenation, so the
                        // path is only valid when LocalDirectory ends with a separator.
                        var installerFile = _update.LocalDirectory + _update.PrimaryFile.FileName;
                        // Only these two update types are signature-checked. A failed check throws
                        // UntrustedCertificate before the installer runs, and the catch block
                        // rethrows that ErrorException as it is.
                        if (_update.Type == UpdateType.PriorityOne || _update.Type == UpdateType.PriorityTwo)
                        {
                            if (!WinVerifyTrustWithPolicy(installerFile, trustError))
                            {
                                Logger.DefaultInstance.TryLog(this, string.Concat(Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Authenticode file:"), installerFile, " verification failed with resultCode: ", trustError));
                                throw new ErrorException(DownloadResult.UntrustedCertificate);
                            }
                            else
                            {
                                UpdateProcessManager.Logger.TryLog(this, string.Concat(Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Authenticode file:"), installerFile, " verification failed with resultCode: ", trustError));
                            }
                        }

                        if (null != installer)
                        {
                            // returnCode receives the installer's own exit code, and
                            // ExecutableUpdate keeps a copy of it below.
                            _update.UpdateResult = installer.InstallUpdate(_update, out returnCode);

                            if (_update is ExecutableUpdate)
                            {
                                ((ExecutableUpdate)_update).ReturnCode = returnCode;
                            }

                            if (_update.RestartRequired)
                            {
                                // The restart prompt appears when the result is Success, or when
                                // the return code is 3010 whatever the result.
                                if (_update.UpdateResult == UpdateResult.Success || 3010 == returnCode)
                                {
                                    DialogResult dr = MessageBox.Show(Strings.SystemRestartRequired, Strings.UpdateManagerTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                                    if (DialogResult.Yes == dr)
                                    {
                                        // Restarts Windows with no delay (-t 00), forcing running
                                        // applications to close (-f). Application.Exit then closes
                                        // this application's forms and message loops.
                                        Process.Start("shutdown", "-r -f -t 00");
                                        Application.Exit();
                                    }
                                    else
                                    {
                                        // Declining only raises RestartRequired, leaving the
                                        // restart to the listeners.
                                        OnRestartRequired();
                                    }
                                }
                            }
                        }

                        // The product is unlocked before OnInstalled runs. Clearing locked stops
                        // the finally block from unlocking it a second time.
                        if (locked)
                        {
                            UnlockProduct();
                            locked = false;
                        }

                        _update.OnInstalled();
                    }
                }
                else
                {
                    // Reached when LockProduct returned false, that is, when the wait for the
                    // product to close was cancelled.
                    _update.UpdateResult = UpdateResult.Fail;
                }
            }
            catch (Exception exception)
            {
                // ErrorExceptions such as UntrustedCertificate, or ProductAlreadyRunning from
                // LockProduct, keep their own error code.
                if (exception is ErrorException)
                {
                    throw;
                }

                throw new ErrorException(UpdateManagerErrors.InstallError, exception);
            }
            finally
            {
                // This is still true only when an exception interrupted the install after the
                // product was locked.
                if (locked)
                {
                    UnlockProduct();
                }
            }

            return _update.UpdateResult;
        }

        /// <summary>
        /// Runs two stages: the WinTrust embedded-signature check, which is skipped when trustError
        /// is 0, then a test that the signing certificate's subject contains one of four accepted
        /// names. Any exception makes the result false and is logged.
        /// </summary>
        private bool WinVerifyTrustWithPolicy(string filePath, UInt32 trustError)
        {
            var finalResult = false;
            try
            {
                if (trustError != 0)
                {
                    finalResult = WinTrust.VerifyEmbeddedSignature(filePath);
                    Logger.DefaultInstance.TryLog(this, string.Concat(Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Authenticode file:"), filePath, " WinVerifyTrust API result: ", finalResult));
                }
                else
                {
                    finalResult = true;
                    Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Installer not signed, skipping authenticode check. Find:") + filePath);
                }

                if (finalResult)
                {
                    // Reset here so that passing the signature check alone is not enough; only a
                    // matching subject name sets the result to true again.
                    finalResult = false;
                    // Built from a signed file, X509Certificate2 holds the certificate taken from
                    // the file's Authenticode signature.
                    var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(filePath);
                    Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Installer certificate subject: ") + cert.Subject);

                    // Each name of the subject is compared whole, so only a signer with that common name is accepted.
                    var subjectNames = cert.SubjectName.Decode(System.Security.Cryptography.X509Certificates.X500DistinguishedNameFlags.UseNewLines).ToLowerInvariant().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // The names were lower-cased above and split one per line, in the "cn=name"
                    // form Decode produces. A constant must therefore match one whole line in that
                    // lower-case form, for example "cn=name", or no signer is accepted.
                    if (Array.IndexOf(subjectNames, UpdateManagerConstants.TorlalorCommonName) >= 0 ||
                        Array.IndexOf(subjectNames, UpdateManagerConstants.MicrosoftCommonName) >= 0 ||
                        Array.IndexOf(subjectNames, UpdateManagerConstants.MCRCommonName) >= 0 ||
                        Array.IndexOf(subjectNames, UpdateManagerConstants.IDSCCommonName) >= 0)
                    {
                        finalResult = true;
                    }
                    else
                    {
                        Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Installer certificate not trusted!"));
                    }
                }
                else
                {
                    Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Signtare check fail. Check windows Authenticode general policy"));
                }

                Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Final Wintrust:"));
            }
            catch (Exception ex)
            {
                // Ensures a failure thrown midway, for example when reading the certificate, is
                // never taken as a pass.
                finalResult = false;
                Logger.DefaultInstance.TryLog(this, Torlalor.UpdateManager.Utilities.LogMessages.GetLogMessage("Exception in WinVerifyTrustWithPolicy. Result: ") + finalResult);
                Logger.DefaultInstance.TryLog(this, ex);
            }

            return finalResult;
        }

        /// <summary>
        /// Tries to create each named mutex. If one already exists, createdNew is false, another
        /// process holds that name, and the method returns true at the first such name. Each mutex
        /// is closed right away, so the check itself holds nothing afterwards.
        /// </summary>
        private bool checkAlreadyRunning()
        {
            bool createdNew = false;
            bool alreadyRunning = false;
            // Two names separated by a comma, checked in order.
            string mutexNames = "CERTO6:UpdateManager:UM:ServiceAndProcess,CERTOR6:UpdateManager:UM:ServiceAndProcess";
            foreach (string mutexName in mutexNames.Split(','))
            {
                Mutex mutex = new Mutex(true, mutexName, out createdNew);
                mutex.Close();
                if (!createdNew)
                {
                    alreadyRunning = true;
                    break;
                }
            }
            return alreadyRunning;
        }

        /// <summary>
        /// The installer is disposed after the call. Exceptions other than ErrorException are
        /// wrapped with SelfUpdateStartFailed.
        /// </summary>
        public bool StartSelfUpdate(int procId)
        {
            try
            {
                using (IUpdateInstaller installer = GetInstaller())
                {
                    return installer.StartSelfUpdate(_update, procId);
                }
            }
            catch (Exception exception)
            {
                if (exception is ErrorException)
                {
                    throw;
                }

                throw new ErrorException(UpdateManagerErrors.SelfUpdateStartFailed, exception);
            }
        }

        /// <summary>
        /// Works like StartSelfUpdate, but wraps other exceptions with SelfUpdateCompleteFailed.
        /// </summary>
        public bool OnSelfUpdateCompleted(string selfUpdateFilenameToDelete, int procId)
        {
            try
            {
                using (IUpdateInstaller installer = GetInstaller())
                {
                    return installer.OnSelfUpdateCompleted(selfUpdateFilenameToDelete, procId);
                }
            }
            catch (Exception exception)
            {
                if (exception is ErrorException)
                {
                    throw;
                }

                throw new ErrorException(UpdateManagerErrors.SelfUpdateCompleteFailed, exception);
            }
        }

        /// <summary>
        /// Calibration, Configuration, Data, SensitiveData and SensitiveCalibration updates report
        /// NAFileVersion without reading the file. Other types take ProductVersion from the file's
        /// version resource, and fall back to NoFileVersion when it is null or empty.
        /// </summary>
        public string GetProductVersion()
        {
            string fileVersion = UpdateManagerConstants.NoFileVersion;
            string filePath = _update.LocalDirectory + _update.PrimaryFile.FileName;

            // The path is built by concatenation, so it is empty only when both the directory and
            // the file name are empty.
            if (string.IsNullOrEmpty(filePath))
            {
                return fileVersion;
            }

            if (_update.Type == UpdateType.Calibration || _update.Type == UpdateType.Configuration || _update.Type == UpdateType.Data || _update.Type == UpdateType.SensitiveData || _update.Type == UpdateType.SensitiveCalibration)
            {
                fileVersion = UpdateManagerConstants.NAFileVersion;
            }
            else
            {
                // Get the file version exposed by the exe's properties.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);

                if (null == fileVersionInfo)
                {
                    fileVersion = UpdateManagerConstants.NoFileVersion;
                }
                else if (string.IsNullOrEmpty(fileVersionInfo.ProductVersion))
                {
                    fileVersion = UpdateManagerConstants.NoFileVersion;
                }
                else
                {
                    fileVersion = fileVersionInfo.ProductVersion;
                }
            }

            return fileVersion;
        }

        public string GetProductName()
        {
            return ProductController.GetProductName(_update.ProductId);
        }

        public bool IsShowHistoryEnabled()
        {
            return ProductController.IsShowHistoryEnabled(_update.ProductId);
        }

        /// <summary>
        /// A CSV history row is written only when the product has history display enabled.
        /// </summary>
        public void WriteInstallationHistory(bool autoInstall)
        {
            if (IsShowHistoryEnabled())
            {
                string productName = GetProductName();
                CsvWriter writer = new CsvWriter();

                writer.WriteInstallationHistory(_update, productName, autoInstall, false);
            }
        }

        /// <summary>
        /// Nothing is sent when the product name is null or empty.
        /// </summary>
        public void WriteInstallationLogsOnServer(bool autoInstall)
        {
            _umInstallationLog = new UpdateManagerInstallationLogs();

            if (null != _umInstallationLog)
            {
                string productName = GetProductName();

                if (!string.IsNullOrEmpty(productName))
                {
                    _umInstallationLog.WriteInstallationLogsOnServer(_update, productName, autoInstall, false, false);
                }
            }
        }

        /// <summary>Locks product to ensure no other UM instances attempt to update the product and cancels update if product is running.</summary>
        protected virtual bool LockProduct()
        {
            // Waits in two phases. For CCC and CDD the named-mutex check runs first; then, for
            // every product, ProductController's running check does. Each phase raises
            // ProductCloseRequired once, polls every ProductCloseCheckInterval until the product
            // is gone or Cancel is set, and raises ProductRunningDialogCloseRequired only if not
            // cancelled. The product is locked only when not cancelled, and a refused lock throws
            // ProductAlreadyRunning.
            string productName = ProductController.GetProductName(_update.ProductId);

            if (productName == "CCC" || productName == "CDD")
            {
                if (checkAlreadyRunning())
                {
                    OnProductCloseRequired(productName);

                    // Blocks the calling thread, so Cancel has to be set from another thread to
                    // end the wait early.
                    while (checkAlreadyRunning())
                    {
                        if (Cancel)
                        {
                            break;
                        }

                        Thread.Sleep(UpdateManagerConstants.ProductCloseCheckInterval);
                    }

                    if (!Cancel)
                    {
                        OnProductRunningDialogCloseRequired();
                    }
                }
            }

            if (ProductController.CheckProductIsRunning(_update.ProductId))
            {
                OnProductCloseRequired(productName);

                while (ProductController.CheckProductIsRunning(_update.ProductId))
                {
                    if (Cancel)
                    {
                        break;
                    }

                    Thread.Sleep(UpdateManagerConstants.ProductCloseCheckInterval);
                }

                if (!Cancel)
                {
                    OnProductRunningDialogCloseRequired();
                }
            }

            if (!Cancel)
            {
                if (!ProductController.LockProduct(_update.ProductId))
                {
                    throw new ErrorException(UpdateManagerErrors.ProductAlreadyRunning);
                }
            }

            // InstallUpdate treats false as UpdateResult.Fail and, in that case, does not call
            // UnlockProduct.
            return (!Cancel);
        }

        protected virtual void UnlockProduct()
        {
            UpdateProcessManager.Logger.TryLog(this, Utilities.LogMessages.GetLogMessage("Unlocking Product (needs to be close for update): ") + _update.Name + " with ProductId: " + _update.ProductId);
            ProductController.UnlockProduct(_update.ProductId);
        }

        protected virtual void OnProductCloseRequired(string productName)
        {
            // The delegate is copied first, so an unsubscribe on another thread cannot null it
            // between the check and the call.
            var handler = _productCloseRequired;

            if (null != handler)
            {
                handler(this, new ProductCloseRequiredEventArgs(productName));
            }
        }

        protected virtual void OnProductRunningDialogCloseRequired()
        {
            if (null != _productRunningDialogCloseRequired)
            {
                _productRunningDialogCloseRequired(this, new EventArgs());
            }
        }

        protected virtual void OnRestartRequired()
        {
            if (null != _restartrequired)
            {
                _restartrequired(this, new EventArgs());
            }
        }

        /// <summary>
        /// Overridable so that a subclass can supply another installer; by default the installer
        /// comes from RemotingProvider.
        /// </summary>
        protected virtual IUpdateInstaller GetInstaller()
        {
            return RemotingProvider.GetProvider<IUpdateInstaller>();
        }

        #endregion Methods
    }
}
