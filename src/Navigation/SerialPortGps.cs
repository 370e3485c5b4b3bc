/*
 * Feeds an NmeaSentenceParser from a serial port opened at 8 data bits, no parity and one stop
 * bit, appending received bytes as ASCII text to the parser's buffer. Port errors other than
 * framing and transmit-buffer-full close the connection and report it lost. IsOpen only tests
 * netPort, so Close must null it.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace Garvelix.PelroZo.Navigation
{
	internal class SerialPortGps : NmeaSentenceParser
	{
		private SerialPort netPort;
		public SerialPortGps()
		{
		}
		public override void Open(string portName, int baudRate)
		{
			if (portName == null)
			{
				throw new ArgumentNullException("portName");
			}
			if (this.IsOpen)
			{
				throw new InvalidOperationException();
			}
			// Clears any text left from an earlier connection before new data can arrive.
			this.ResetBuffer();
			try
			{
				this.netPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
				this.netPort.DataReceived +=  new SerialDataReceivedEventHandler(this.OnNetPortDataReceived);
				this.netPort.ErrorReceived +=  new SerialErrorReceivedEventHandler(this.OnNetPortErrorReceived);
				this.netPort.Open();
				this.OnConnectionEstablished();
			}
			catch
			{
				// Close acts only once netPort is assigned, removing the handlers and raising
				// ConnectionClosed; throw; then rethrows the original exception.
				this.Close();
				throw;
			}
		}
		public override bool IsOpen
		{
			get
			{
				return this.netPort != null;
			}
		}
		private void OnNetPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			if (e.EventType == SerialError.Frame || e.EventType == SerialError.TXFull)
			{
				return;
			}
			this.Close();
			this.OnConnectionLost(EventArgs.Empty);
		}
		private void OnNetPortDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Any read or decode failure is swallowed and leaves text null, so nothing is appended
			// for that event.
			string text = null;
			try
			{
				byte[] array = new byte[this.netPort.BytesToRead];
				int count = this.netPort.Read(array, 0, array.Length);
				text = Encoding.ASCII.GetString(array, 0, count);
			}
			catch
			{
			}
			if (text != null)
			{
				this.AppendBuffer(text);
			}
		}
		public override void Close()
		{
			if (this.IsOpen)
			{
				// Handlers are removed before closing, so no later callback from this port reaches
				// them.
				this.netPort.DataReceived -= new SerialDataReceivedEventHandler(this.OnNetPortDataReceived);
				this.netPort.ErrorReceived -= new SerialErrorReceivedEventHandler(this.OnNetPortErrorReceived);
				try
				{
					this.netPort.Close();
				}
				catch
				{
				}
				this.netPort = null;
				this.ResetBuffer();
				this.OnConnectionClosed();
			}
		}
	}
}
