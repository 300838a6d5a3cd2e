using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GALMEZA.MVVM
{
    /// <summary>
    /// Base of observable objects: raises <see cref="PropertyChanged"/> when a property set through
    /// <see cref="SetProperty{T}"/> changes. Derived classes release their resources in <see cref="DisposeCore"/>.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public void Dispose()
        {
            DisposeCore();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeCore()
        {
        }
    }
}
