/*
 * Runs one update process at a time. StartUpdateProcess checks its input, creates a controller and
 * a view bound to it, subscribes to the controller's Finished, RestartRequired and ExitRequired
 * events, and starts the controller. Non-null controller and view references mark a process as in
 * progress, and Controller_Finished clears them so the next one can start. The controller's events
 * are raised again as this class's own events. The static Logger defaults to the shared default
 * logger and is also used by the installer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public class UpdateProcessManager : DisposableObject
    {
        #region Members

        /// <summary>
        /// Guards the controller and view references and the three handler fields.
        /// </summary>
        private readonly object m_lockObject;

        private IUpdateProcessController m_controller;
        private IUpdateProcessView m_view;

        private EventHandler UpdateProcessFinishedEvent;
        private EventHandler RestartRequiredEvent;
        private EventHandler ExitRequiredEvent;

        #endregion Members

        #region Properties

        /// <summary>
        /// The static constructor sets this to Logger.DefaultInstance; the internal setter lets
        /// code in the same assembly replace it.
        /// </summary>
        public static ILogger Logger { get; internal set; }

        #endregion Properties

        static UpdateProcessManager()
        {
            Logger = Torlalor.UpdateManager.Utilities.Logger.DefaultInstance;
        }

        #region Events

        /// <summary>Event that's thrown when an update process finishes, but before related UI has had an opportunity to close.</summary>
        public event EventHandler UpdateProcessFinished
        {
            add
            {
                lock (m_lockObject)
                {
                    UpdateProcessFinishedEvent += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    UpdateProcessFinishedEvent -= value;
                }
            }
        }

        /// <summary>
        /// Event that's raised when certain update installation requires system restart. 
        /// </summary>
        public event EventHandler RestartRequired
        {
            add
            {
                lock (m_lockObject)
                {
                    RestartRequiredEvent += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    RestartRequiredEvent -= value;
                }
            }
        }

        #endregion Events

        #region Event Method

        protected virtual void OnUpdateProcessFinished()
        {
            // The handler is copied first, so an unsubscribe on another thread cannot null it
            // between the check and the call.
            var evt = UpdateProcessFinishedEvent;

            if (null != evt)
            {
                evt(this, EventArgs.Empty);
            }
        }

        protected virtual void OnRestartRequired()
        {
            var evt = RestartRequiredEvent;

            if (null != evt)
            {
                evt(this, EventArgs.Empty);
            }
        }

        public event EventHandler ExitRequired
        {
            add
            {
                lock (m_lockObject)
                {
                    ExitRequiredEvent += value;
                }
            }
            remove
            {
                lock (m_lockObject)
                {
                    ExitRequiredEvent -= value;
                }
            }
        }

        protected virtual void OnExitRequired()
        {
            var evt = ExitRequiredEvent;

            if (null != evt)
            {
                evt(this, EventArgs.Empty);
            }
        }

        #endregion Event Method

        public UpdateProcessManager()
            : base()
        {
            m_lockObject = new object();

            m_controller = null;
            m_view = null;
        }

        /// <summary>
        /// Throws on a null list, when both lists are empty and there is no updateQuery, when
        /// maxDownloads is zero or less, and while a previous process is still in progress. All the
        /// setup runs under the lock, so two concurrent calls cannot both pass the in-progress
        /// check.
        /// </summary>
        public virtual void StartUpdateProcess(IList<Update> updatesRequiringDownload, IList<Update> updatesReadyToInstall, int maxDownloads, IUpdateQuery updateQuery)
        {
            lock (m_lockObject)
            {
                if (null == updatesRequiringDownload)
                {
                    throw new ArgumentNullException("updatesRequiringDownload");
                }
                if (null == updatesReadyToInstall)
                {
                    throw new ArgumentNullException("updatesReadyToInstall");
                }
                // An updateQuery alone is enough to start a process, even with both lists empty.
                if (0 == updatesReadyToInstall.Count && 0 == updatesRequiringDownload.Count && null == updateQuery)
                {
                    throw new ArgumentException("No updates to process.");
                }
                if (maxDownloads <= 0)
                {
                    throw new ArgumentException("maxDownloads");
                }
                if (null != m_view || null != m_controller)
                {
                    throw new InvalidOperationException("Cannot update while an update is already in process!");
                }

                // The controller is created first because the view is bound to it.
                m_controller = CreateController();
                m_view = CreateView(m_controller);

                // The handlers are attached before the controller starts, so events it raises once
                // started reach this manager.
                m_controller.Finished += new EventHandler(Controller_Finished);
                m_controller.RestartRequired += new EventHandler<EventArgs>(Controller_RestartRequired);
                m_controller.ExitRequired += new EventHandler<ExitRequiredEventArgs>(Controller_ExitRequired);
                m_controller.StartUpdateProcess(updatesRequiringDownload, updatesReadyToInstall, maxDownloads, updateQuery);
            }
        }   

        public virtual IUpdateProcessView CreateView(IUpdateProcessController controller)
        {
            if (null == controller)
            {
                throw new ArgumentNullException("controller");
            }

            UpdateProcessView view = new UpdateProcessView();
            view.SetController(controller);
            return view;
        }

        internal virtual IUpdateProcessController CreateController()
        {
            return new UpdateProcessController();
        }
        
        protected virtual void Controller_Finished(object sender, EventArgs e)
        {
            // The process is over: another one may be started.
            lock (m_lockObject)
            {
                m_controller = null;
                m_view = null;
            }

            // Raised outside the lock and after the references are cleared, so a handler can start
            // a new process.
            OnUpdateProcessFinished();
        }

        protected virtual void Controller_RestartRequired(object sender, EventArgs e)
        {
            OnRestartRequired();
        }

        protected virtual void Controller_ExitRequired(object sender, ExitRequiredEventArgs e)
        {
            // The ExitRequiredEventArgs are not passed on; listeners receive EventArgs.Empty.
            OnExitRequired();
        }

        /// <summary>
        /// Clears the references under the lock, as Controller_Finished does, and then forces a
        /// garbage collection.
        /// </summary>
        protected override void Cleanup()
        {
            lock (m_lockObject)
            {
                m_controller = null;
                m_view = null;
            }

            GC.Collect();
        }
    }
}
