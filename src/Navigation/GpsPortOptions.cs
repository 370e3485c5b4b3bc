/*
 * Plain holder for a port name and baud rate, defaulting to the name "Simulate" and 9600 baud; the
 * setters accept any value unchecked.
 */
namespace Garvelix.PelroZo.Navigation
{
	public class GpsPortOptions
	{
		private string portName;
		private int baudRate;
		public GpsPortOptions()
		{
			this.PortName = "Simulate";
			this.BaudRate = 9600;
		}
		public string PortName
		{
			get
			{
				return this.portName;
			}
			set
			{
				this.portName = value;
			}
		}
		public int BaudRate
		{
			get
			{
				return this.baudRate;
			}
			set
			{
				this.baudRate = value;
			}
		}
	}
}
