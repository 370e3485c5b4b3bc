/*
 * Labelling options whose AirfieldLabelling setter calls NotifyPropertyChanged only when the value
 * actually changes.
 */
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Mapping
{
	public class EntityLabellingOptions : BufferedOptions
	{
		private AirfieldLabellingType airfieldLabelling;

		public EntityLabellingOptions() { }

		public AirfieldLabellingType AirfieldLabelling
		{
			get { return airfieldLabelling; }
			set
			{
				if (value != airfieldLabelling)
				{
					airfieldLabelling = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
