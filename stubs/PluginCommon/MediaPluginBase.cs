// Stand-in for the host SDK's plug-in base class (Cyrofen.GoldenGate.PluginCommon): the calls the
// host makes (Execute, Abort, Close) and the hooks a plug-in overrides.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using AppFramework;

namespace Cyrofen.GoldenGate.PluginCommon
{
    public abstract class MediaPluginBase
    {
        protected string _title;

        protected string _description;

        protected ImageSource _thumbnail;

        /// <summary>
        /// Raised once the plug-in has ended, by Abort or by Close.
        /// </summary>
        public event EventHandler Ended;

        public IAppService AppService { get; set; }

        public ExecutePurpose Purpose { get; set; }

        public IList<IMediaBase> TargetMediaBases { get; set; } = new List<IMediaBase>();

        /// <summary>
        /// Gives true, with the message to show, when the plug-in refuses the tray.
        /// </summary>
        public virtual bool IsFilterMsg(IMediaTrayCollection items, ref string msg)
        {
            return false;
        }

        public void Execute()
        {
            if (InitializeCore())
            {
                OnExecuteCore();
            }
        }

        public virtual void Abort()
        {
            OnAbortCore();
            OnCleanup();
            OnEnded();
        }

        public void Close()
        {
            OnCloseCore();
            OnCleanup();
            OnEnded();
        }

        protected virtual bool InitializeCore()
        {
            return true;
        }

        protected virtual void OnAbortCore()
        {
        }

        protected virtual void OnExecuteCore()
        {
        }

        protected virtual void OnCloseCore()
        {
        }

        protected virtual void OnCleanup()
        {
        }

        private void OnEnded()
        {
            if (Ended != null)
            {
                Ended(this, EventArgs.Empty);
            }
        }
    }
}
