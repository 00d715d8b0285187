// The host's part: a short WPF program that loads the e-mail plug-in over the media files named
// on its command line, as the media organizer does.
// Usage: Example [launch|edit|mediafile] file...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.Share.Email;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ExecutePurpose purpose = ExecutePurpose.Launch;
            IEnumerable<string> files = args;
            string[] purposes = Enum.GetNames(typeof(ExecutePurpose));
            if (args.Length > 0 && purposes.Contains(args[0], StringComparer.OrdinalIgnoreCase))
            {
                purpose = (ExecutePurpose)Enum.Parse(typeof(ExecutePurpose), args[0], true);
                files = args.Skip(1);
            }

            Application application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            Window window = new Window { Title = "Media organizer", Width = 900, Height = 650 };
            application.MainWindow = window;
            AppService host = new AppService(window);

            List<IMediaBase> items = new List<IMediaBase>();
            foreach (string file in files)
            {
                MediaItem item = host.Library.Open(file);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            EmailPlugin plugin = new EmailPlugin { AppService = host, Purpose = purpose };
            if (purpose == ExecutePurpose.Edit)
            {
                plugin.TargetMediaBases = items;
            }
            else
            {
                items.ForEach(host.WorkspaceController.MediaTrayItemCollection.Add);
            }

            bool ended = false;
            plugin.Ended += (sender, e) => { ended = true; application.Shutdown(); };
            window.Closing += (sender, e) =>
            {
                if (!ended)
                {
                    e.Cancel = true;
                    plugin.Abort();
                }
            };
            window.Loaded += (sender, e) =>
            {
                // The host filters the tray only when it launches the plug-in over it.
                string message = string.Empty;
                if (purpose == ExecutePurpose.Launch && items.Count > 0
                    && plugin.IsFilterMsg(host.WorkspaceController.MediaTrayItemCollection, ref message))
                {
                    host.MessageBox.Show(message, window.Title, MessageBoxImage.Information, MessageBoxButton.OK);
                    ended = true;
                    application.Shutdown();
                    return;
                }

                plugin.Execute();
            };
            application.Run(window);
        }
    }
}
