/*
 * Base view model that raises PropertyChanged for data binding and provides overridable hooks to
 * prepare, verify, copy back and release data. Each hook does nothing by default, and
 * VerifyDataOfView returns true.
 */
using System.ComponentModel;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public virtual void PrepareDataForView() {}
        public virtual void PrepareDataForDataModel() { }
        public virtual bool VerifyDataOfView() { return true; }
        public virtual void ReleaseDataReference() { }
    }
}
