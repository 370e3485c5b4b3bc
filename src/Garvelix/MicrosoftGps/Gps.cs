using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Garvelix.MicrosoftGps
{
	/// <summary>
	/// Wraps the GPS Intermediate Driver (gpsapi.dll) of a Windows CE device. The driver signals
	/// two native events, one for new location data and one for a change of device state; a
	/// background thread waits on them and raises LocationChanged and DeviceStateChanged.
	/// </summary>
	internal class Gps
	{
		const int EventSet = 3;
		const int Infinite = -1;
		const int ErrorSuccess = 0;
		/// <summary>
		/// Positions older than this, in milliseconds, are reported with no valid fields.
		/// </summary>
		const int MaximumPositionAge = 2000;

		static object presenceSync = new object();
		static bool presenceChecked;
		static bool libraryPresent;

		IntPtr gpsHandle;
		IntPtr newLocationHandle;
		IntPtr deviceStateChangedHandle;
		IntPtr stopHandle;
		Thread eventThread;
		volatile bool stopping;

		/// <summary>
		/// Raised on the driver's event thread when the driver has new location data.
		/// </summary>
		public event EventHandler<LocationChangedEventArgs> LocationChanged;

		/// <summary>
		/// Raised on the driver's event thread when the driver or device state changes.
		/// </summary>
		public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

		/// <summary>
		/// Whether the device has the GPS Intermediate Driver. Found once by asking the driver for
		/// its state; a missing library or entry point means the driver is absent.
		/// </summary>
		public static bool GpsLibraryPresent
		{
			get
			{
				lock (presenceSync)
				{
					if (!presenceChecked)
					{
						try
						{
							GPSGetDeviceState(new GpsDeviceState());
							libraryPresent = true;
						}
						catch (DllNotFoundException)
						{
							libraryPresent = false;
						}
						catch (EntryPointNotFoundException)
						{
							libraryPresent = false;
						}
						presenceChecked = true;
					}
					return libraryPresent;
				}
			}
		}

		/// <summary>
		/// True between Open and Close.
		/// </summary>
		public bool Opened
		{
			get { return this.gpsHandle != IntPtr.Zero; }
		}

		/// <summary>
		/// Opens the driver and starts listening for its events. Does nothing if already open.
		/// </summary>
		public void Open()
		{
			if (this.Opened)
			{
				return;
			}

			this.newLocationHandle = CreateEvent(IntPtr.Zero, 0, 0, null);
			this.deviceStateChangedHandle = CreateEvent(IntPtr.Zero, 0, 0, null);
			this.stopHandle = CreateEvent(IntPtr.Zero, 0, 0, null);
			this.gpsHandle = GPSOpenDevice(this.newLocationHandle, this.deviceStateChangedHandle, null, 0);
			if (this.gpsHandle == IntPtr.Zero)
			{
				this.ReleaseHandles();
				throw new InvalidOperationException("The GPS Intermediate Driver could not be opened.");
			}

			this.stopping = false;
			this.eventThread = new Thread(new ThreadStart(this.WaitForGpsEvents));
			this.eventThread.IsBackground = true;
			this.eventThread.Start();
		}

		/// <summary>
		/// Stops listening and closes the driver. May be called from an event handler, in which
		/// case the event thread ends once the handler returns.
		/// </summary>
		public void Close()
		{
			if (!this.Opened)
			{
				return;
			}

			this.stopping = true;
			EventModify(this.stopHandle, EventSet);
			if (this.eventThread != null && Thread.CurrentThread != this.eventThread)
			{
				this.eventThread.Join();
			}
			this.eventThread = null;

			GPSCloseDevice(this.gpsHandle);
			this.gpsHandle = IntPtr.Zero;
			this.ReleaseHandles();
		}

		/// <summary>
		/// Reads the latest position from the driver.
		/// </summary>
		public GpsPosition GetPosition()
		{
			GpsPosition position = new GpsPosition();
			if (!this.Opened || GPSGetPosition(this.gpsHandle, position, MaximumPositionAge, 0) != ErrorSuccess)
			{
				// A failed read reports no valid fields.
				position.validFields = 0;
			}
			return position;
		}

		/// <summary>
		/// Reads the driver and device state.
		/// </summary>
		public GpsDeviceState GetDeviceState()
		{
			GpsDeviceState state = new GpsDeviceState();
			GPSGetDeviceState(state);
			return state;
		}

		void WaitForGpsEvents()
		{
			IntPtr[] handles = new IntPtr[] { this.newLocationHandle, this.deviceStateChangedHandle, this.stopHandle };
			while (!this.stopping)
			{
				int index = WaitForMultipleObjects(handles.Length, handles, 0, Infinite);
				if (this.stopping)
				{
					break;
				}
				if (index == 0)
				{
					EventHandler<LocationChangedEventArgs> handler = this.LocationChanged;
					if (handler != null)
					{
						handler(this, new LocationChangedEventArgs(this.GetPosition()));
					}
				}
				else if (index == 1)
				{
					EventHandler<DeviceStateChangedEventArgs> handler = this.DeviceStateChanged;
					if (handler != null)
					{
						handler(this, new DeviceStateChangedEventArgs(this.GetDeviceState()));
					}
				}
				else
				{
					// The stop event or a failed wait ends the thread.
					break;
				}
			}
		}

		void ReleaseHandles()
		{
			CloseHandleIfSet(ref this.newLocationHandle);
			CloseHandleIfSet(ref this.deviceStateChangedHandle);
			CloseHandleIfSet(ref this.stopHandle);
		}

		static void CloseHandleIfSet(ref IntPtr handle)
		{
			if (handle != IntPtr.Zero)
			{
				CloseHandle(handle);
				handle = IntPtr.Zero;
			}
		}

		#region Native methods

		[DllImport("gpsapi.dll")]
		static extern IntPtr GPSOpenDevice(IntPtr hNewLocationData, IntPtr hDeviceStateChange, [MarshalAs(UnmanagedType.LPWStr)] string szDeviceName, int dwFlags);

		[DllImport("gpsapi.dll")]
		static extern int GPSCloseDevice(IntPtr hGpsDevice);

		[DllImport("gpsapi.dll")]
		static extern int GPSGetPosition(IntPtr hGpsDevice, [In, Out] GpsPosition pGpsPosition, int dwMaximumAge, int dwFlags);

		[DllImport("gpsapi.dll")]
		static extern int GPSGetDeviceState([In, Out] GpsDeviceState pGpsDevice);

		[DllImport("coredll.dll")]
		static extern IntPtr CreateEvent(IntPtr lpEventAttributes, int bManualReset, int bInitialState, [MarshalAs(UnmanagedType.LPWStr)] string lpName);

		[DllImport("coredll.dll")]
		static extern int EventModify(IntPtr hEvent, int function);

		[DllImport("coredll.dll")]
		static extern int WaitForMultipleObjects(int nCount, IntPtr[] lpHandles, int fWaitAll, int dwMilliseconds);

		[DllImport("coredll.dll")]
		static extern int CloseHandle(IntPtr hObject);

		#endregion
	}
}
