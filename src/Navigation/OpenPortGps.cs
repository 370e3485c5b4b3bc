using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Reads NMEA text from a port opened as a plain file, for ports the serial driver cannot
	/// configure (virtual and multiplexed GPS ports). The port keeps the settings it already
	/// has: the baud rate is not applied. A background thread reads whatever arrives and feeds
	/// it to the sentence parser; IsOpen means a stream is held.
	/// </summary>
	internal class OpenPortGps : NmeaSentenceParser
	{
		/// <summary>
		/// Wait before reading again after a read returned no data.
		/// </summary>
		const int IdleReadMilliseconds = 100;

		Stream portStream;
		Thread readThread;
		volatile bool closing;

		public OpenPortGps()
		{
		}

		public override bool IsOpen
		{
			get
			{
				return this.portStream != null;
			}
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
			// Cleared first so leftovers from a previous connection cannot join new sentences.
			this.ResetBuffer();
			// Windows CE names a port device with a trailing colon, for example COM1:.
			string path = portName;
			if (Environment.OSVersion.Platform == PlatformID.WinCE && !path.EndsWith(":"))
			{
				path += ":";
			}
			this.portStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			this.closing = false;
			this.readThread = new Thread(new ThreadStart(this.ReadPort));
			this.readThread.IsBackground = true;
			this.readThread.Start();
			this.OnConnectionEstablished();
		}

		void ReadPort()
		{
			Stream stream = this.portStream;
			byte[] data = new byte[512];
			while (!this.closing)
			{
				int count;
				try
				{
					count = stream.Read(data, 0, data.Length);
				}
				catch
				{
					// A failed read drops the connection, unless it was caused by closing.
					if (!this.closing)
					{
						this.Close();
						this.OnConnectionLost(EventArgs.Empty);
					}
					return;
				}
				if (this.closing)
				{
					return;
				}
				if (count == 0)
				{
					// Nothing to read yet; the one-second timer reports a port that stays silent.
					Thread.Sleep(IdleReadMilliseconds);
					continue;
				}
				try
				{
					this.AppendBuffer(Encoding.ASCII.GetString(data, 0, count));
				}
				catch
				{
					// The parser has dropped the sentence it cannot read, so reading goes on with
					// the data that follows.
				}
			}
		}

		public override void Close()
		{
			if (this.IsOpen)
			{
				this.closing = true;
				try
				{
					this.portStream.Close();
				}
				catch
				{
				}
				// Waits for the reader so no data arrives after closing, unless the reader itself
				// is closing the port.
				if (this.readThread != null && Thread.CurrentThread != this.readThread)
				{
					this.readThread.Join();
				}
				this.readThread = null;
				this.portStream = null;
				this.ResetBuffer();
				this.OnConnectionClosed();
			}
		}
	}
}
