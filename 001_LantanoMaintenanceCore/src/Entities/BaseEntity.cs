/*
 * Base for entities that notify bindings: subclasses in this assembly call OnPropertyChanged after
 * changing a bound property.
 */
using System.ComponentModel;

namespace Lantano.Maintenance.Core.Entities
{
    public class BaseEntity : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged; // Inherited from INotifyPropertyChanged

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
