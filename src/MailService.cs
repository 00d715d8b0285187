/*
 * Describes one mail service entry: display name, icon path, protocol, host, two ports, a size
 * limit, a fail-record flag and a WPF tooltip. Each property reads and writes its private backing
 * field directly, with no validation. The constructor starts the four string properties empty and
 * sets the numeric defaults. Property change notification can be raised through OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class MailService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers first, because invoking the event with no handlers attached would
        /// throw a NullReferenceException.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Name 
        {
            get { return name; }
            set { name =value; }
        }

        public string IconUri 
        {
            get { return iconUri; }
            set { iconUri = value; }
        }

        public string Protocal
        {
            get { return protocal; }
            set { protocal = value; }
        }

        public long SizeLimit 
        {
            get { return sizeLimit; }
            set { sizeLimit = value; }
        }

        public string Host 
        { 
            get { return host; }
            set { host = value; }
        }

        public int Port 
        { 
            get { return port; }
            set { port = value; }
        }

        public int Port2
        {
            get { return port2; }
            set { port2 = value; }
        }

        public bool InitialFailRecord
        {
            get { return initialFailRecord; }
            set { initialFailRecord = value; }
        }
        public ToolTip ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; }
        }
        
        /// <summary>
        /// Strings start as empty text rather than null; ToolTip stays null and InitialFailRecord
        /// false until set. The size limit is assigned through its field rather than the SizeLimit
        /// setter.
        /// </summary>
        public MailService()
        {
            Name = "";
            IconUri = "";
            Protocal = "";
            Host = "";
            Port = 25;
            Port2 = 587;
            sizeLimit = 10;
        }

        private string name;
        private string iconUri;
        private string protocal;
        private long sizeLimit;
        private string host;
        private int port, port2;
        private bool initialFailRecord;
        private System.Windows.Controls.ToolTip toolTip;
    }
}
