using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DrataFen.Windows.Controls
{
    /// <summary>
    /// Base for view models that bindings watch for changes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
