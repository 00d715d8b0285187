// The host's part: its progress window, a small modal window with a bar, a text and Cancel.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cyrofen.GoldenGate.PluginCommon;

namespace Example
{
    public class ProgressDialog : IProgressBar
    {
        private readonly Window owner;
        private Window window;
        private ProgressBar bar;
        private TextBlock text;
        private Button cancel;
        private int maximum = 100;
        private string title = string.Empty;
        private bool isIndeterminate;
        private bool isCancellingEnabled = true;

        public ProgressDialog(Window owner)
        {
            this.owner = owner;
        }

        public event EventHandler CancelClick;

        public event EventHandler Opened;

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; OnWindow(() => bar.Maximum = value); }
        }

        public string Title
        {
            get { return title; }
            set { title = value; OnWindow(() => window.Title = value); }
        }

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set { isIndeterminate = value; OnWindow(() => bar.IsIndeterminate = value); }
        }

        public bool IsCancellingEnabled
        {
            get { return isCancellingEnabled; }
            set { isCancellingEnabled = value; OnWindow(() => cancel.IsEnabled = value); }
        }

        /// <summary>
        /// Shows the window modally: Opened is raised once it is shown, and Show returns after
        /// Close.
        /// </summary>
        public void Show()
        {
            bar = new ProgressBar { Height = 18, Maximum = maximum, IsIndeterminate = isIndeterminate };
            text = new TextBlock { Margin = new Thickness(0, 6, 0, 6) };
            cancel = new Button { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right, IsEnabled = isCancellingEnabled };
            cancel.Click += (sender, e) => CancelClick?.Invoke(sender, e);
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(bar);
            panel.Children.Add(text);
            panel.Children.Add(cancel);
            window = new Window
            {
                Title = title,
                Owner = owner,
                Content = panel,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            window.ContentRendered += (sender, e) => Opened?.Invoke(this, EventArgs.Empty);
            window.ShowDialog();
            window = null;
        }

        public void Close()
        {
            OnWindow(() => window.Close());
        }

        public void UpdateProgress(int value, string description)
        {
            OnWindow(() =>
            {
                bar.Value = value;
                text.Text = description;
            });
        }

        /// <summary>
        /// Shows the window and runs the work on a background worker that reports progress and can
        /// be cancelled; the window closes when the work completes.
        /// </summary>
        public void RunWorkerThread(string workTitle, DoWorkEventHandler work)
        {
            Title = workTitle;
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            worker.DoWork += work;
            worker.ProgressChanged += (sender, e) => UpdateProgress(e.ProgressPercentage, e.UserState as string);
            worker.RunWorkerCompleted += (sender, e) => Close();
            EventHandler start = (sender, e) => worker.RunWorkerAsync();
            EventHandler stop = (sender, e) => worker.CancelAsync();
            Opened += start;
            CancelClick += stop;
            Show();
            Opened -= start;
            CancelClick -= stop;
        }

        private void OnWindow(Action action)
        {
            owner.Dispatcher.Invoke(() =>
            {
                if (window != null)
                {
                    action();
                }
            });
        }
    }
}
