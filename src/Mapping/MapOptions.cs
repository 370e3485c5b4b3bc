/*
 * Holds map display options with one setting, the annotation type, which defaults to weather.
 * Setting MapAnnotation raises a property change notification only when the value differs, so
 * repeated GPS state events with the same state notify nobody.
 */
using Garvelix.Aviation.Managers; 
using Garvelix.PelroZo.Navigation; 
using Garvelix.PelroZo; 
using Garvelix.Aviation; 
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Mapping
{
    internal class MapOptions : BufferedOptions
    {
        #region Storage
        private MapAnnotationType mapAnnotation = MapAnnotationType.Weather;
        #endregion

        #region Construction
        public MapOptions()
        {
        }
        #endregion

        #region Properties
        internal MapAnnotationType MapAnnotation
        {
            get
            {
                return mapAnnotation;
            }
            set
            {
                if (value != mapAnnotation)
                {
                    mapAnnotation = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
    }
}
