// Stand-in for the host SDK's tray collection types (Cyrofen.GoldenGate.PluginCommon): the host's
// tray is an ObservableList of media whose TrayFilter filters its default view.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace Cyrofen.GoldenGate.PluginCommon
{
    public interface IMediaTrayCollection : IList<IMediaBase>, INotifyCollectionChanged
    {
        Predicate<IMediaBase> TrayFilter { get; set; }

        ICollectionView View { get; }
    }

    public class ObservableList<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// The host's tray: its View shows the items that TrayFilter accepts, all of them while it
    /// is null.
    /// </summary>
    public class MediaTrayCollection : ObservableList<IMediaBase>, IMediaTrayCollection
    {
        private Predicate<IMediaBase> trayFilter;

        public Predicate<IMediaBase> TrayFilter
        {
            get
            {
                return trayFilter;
            }
            set
            {
                trayFilter = value;
                View.Filter = value == null ? (Predicate<object>)null : item => value(item as IMediaBase);
            }
        }

        public ICollectionView View
        {
            get
            {
                return CollectionViewSource.GetDefaultView(this);
            }
        }
    }
}
