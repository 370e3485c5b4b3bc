/*
 * Loads a binary wind forecast into one atmospheric model per valid time, answers wind queries by
 * blending the two loaded models that bracket a 3-hour slot, and records which times, positions
 * and levels callers have asked for. LoadForecastData checks a header, reads the region, then
 * hands each epoch to ReadForecastEpoch, which passes each wind record to ReadWind; the result
 * replaces every previously loaded epoch. GetWind registers requirements only between BeginSession
 * and EndSession, and EndSession raises RequirementsChanged at most once for that batch.
 * Time-service updates and SetInspectionAltitude register requirements outside any session and
 * raise the event straight away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Combined = Garvelix.Mapping.VerticalPosition;

namespace Garvelix.PelroZo.Briefing
{
	internal class AtmosphericModelManager
	{
		/// <summary>
		/// Kept as a multiple of 100 between 0 and 60000 by SetInspectionAltitude.
		/// </summary>
		private int inspectionAltitude = 3000;
		private AtmosphericModelRequirementManager requirementManager;
		private bool inSession;
		/// <summary>
		/// Set when any GetWind call inside the open session registered something new, so
		/// EndSession can raise a single RequirementsChanged.
		/// </summary>
		private bool sessionChanges;
		private WeatherTimeService timeService;
		/// <summary>
		/// Keyed by each model's ValidTime; GetModelEpochsFromDateTime looks up keys on 3-hour
		/// boundaries.
		/// </summary>
		private Dictionary<DateTime, AtmosphericModel> loadedModelEpochs;

		public event EventHandler ForecastDataChanged;
		public event EventHandler<ForecastDataEventArgs> ForecastDataReceived;
		public event EventHandler InspectionDetailsChanged;
		public event EventHandler InitialPopulationComplete;
		public event EventHandler RequirementsChanged;

		public AtmosphericModelManager(WeatherTimeService timeService)
		{
			this.timeService = timeService;
			this.requirementManager = new AtmosphericModelRequirementManager();
			this.loadedModelEpochs = new Dictionary<DateTime, AtmosphericModel>();

			timeService.TimeUpdated += OnInspectionTimeUpdated;
		}

		void OnInspectionTimeUpdated(object sender, EventArgs e)
		{
			// Fires immediately rather than waiting for a session, and only when the time was not
			// already registered.
			if (this.requirementManager.RegisterDateTimeRequirement(timeService.EffectiveInspectionTime))
				this.OnRequirementsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets the weather time service.
		/// </summary>
		public WeatherTimeService TimeService
		{
			get { return this.timeService; }
		}

		/// <summary>
		/// Raises the <see cref="RequirementsChanged"/> event.
		/// </summary>
		protected virtual void OnRequirementsChanged(EventArgs e)
		{
			if (RequirementsChanged != null)
				RequirementsChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="InitialPopulationComplete"/> event.
		/// </summary>
		protected virtual void OnInitialPopulationComplete(EventArgs e)
		{
			if (InitialPopulationComplete != null)
				InitialPopulationComplete(this, e);
		}

		/// <summary>
		/// Raises the <see cref="InspectionDetailsChanged"/> event.
		/// </summary>
		protected virtual void OnInspectionDetailsChanged(EventArgs e)
		{
			if (InspectionDetailsChanged != null)
				InspectionDetailsChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="ForecastDataReceived"/> event.
		/// </summary>
		protected virtual void OnForecastDataReceived(ForecastDataEventArgs e)
		{
			if (ForecastDataReceived != null)
				ForecastDataReceived(this, e);
		}

		/// <summary>
		/// Raises the <see cref="ForecastDataChanged"/> event.
		/// </summary>
		protected virtual void OnForecastDataChanged(EventArgs e)
		{
			if (ForecastDataChanged != null)
				ForecastDataChanged(this, e);
		}

		/// <summary>
		/// Gets the requirement manager.
		/// </summary>
		public AtmosphericModelRequirementManager Requirements
		{
			get { return requirementManager; }
		}

		/// <summary>
		/// Begins a session where requirements can be registered.
		/// </summary>
		public void BeginSession()
		{
			this.inSession = true;
			this.sessionChanges = false;
		}

		/// <summary>
		/// Ends the session, and raises <see cref="RequirementsChanged"/> if necessary.
		/// </summary>
		public void EndSession()
		{
			this.inSession = false;
			// The flag is copied and cleared before the event is raised, so handlers start from a
			// reset state.
			bool sessionChanges = this.sessionChanges;
			this.sessionChanges = false;

			if (sessionChanges) this.OnRequirementsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Loads model data from a byte array.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="messageLog">The message log to report errors to.</param>
		public void LoadForecastData(byte[] data, Aviation.MessageLog messageLog)
		{
			// Create a memory stream and reader for the wind forecast, to load it in.
			// Read the identifier value at the beginning to double check we have the correct file.
			using (MemoryStream input = new MemoryStream(data))
			using (BinaryReader windForecastReader = new BinaryReader(input, Encoding.UTF8))
			{
				long id = windForecastReader.ReadInt64();
				// A header mismatch returns before anything is cleared, so existing epochs stay
				// loaded and no event is raised.
				if (id != 7689292743L)
					return;

				EarthClippingRegion region = new EarthClippingRegion(
					windForecastReader.ReadDouble(), windForecastReader.ReadDouble(),
					windForecastReader.ReadDouble(), windForecastReader.ReadDouble());

				// Epochs are cleared only after the header and region have been read.
				loadedModelEpochs.Clear();
				try
				{
					while (true)
					{
						// Any record other than the two markers is read and ignored; running off
						// the end of the data without EndData throws into the catch below.
						string line = windForecastReader.ReadString();
						if (line == "EndData")
						{
							break;
						}
						else if (line == "StartEpoch")
						{
							AtmosphericModel model = ReadForecastEpoch(windForecastReader, region);
							// A later epoch with the same valid time replaces the earlier one.
							loadedModelEpochs[model.ValidTime] = model;
						}
					}

					OnForecastDataReceived(new ForecastDataEventArgs(data));
				}
				catch
				{
					// Any failure in parsing discards every epoch read so far, including complete
					// ones.
					loadedModelEpochs.Clear();
					messageLog.ShowMessage(new Message(
						String.Format(
							Properties.LanguageStrings.NoticeWebDataCorruption,
							"Forecast Wind"),
						MessageSeverity.Warning));
				}
				// Raised whether parsing succeeded or failed.
				OnForecastDataChanged(new ForecastDataEventArgs(data));
			}

			// Runs after the reader is disposed, and only if at least one epoch survived parsing.
			if (loadedModelEpochs.Count != 0)
				OnInitialPopulationComplete(EventArgs.Empty);
		}

		private AtmosphericModel ReadForecastEpoch(BinaryReader reader, EarthClippingRegion region)
		{
			// The valid time is stored as a UTC Windows file time; the forecast age is a whole
			// number of hours.
			DateTime validTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
			TimeSpan forecastAge = TimeSpan.FromHours(reader.ReadInt32());

			AtmosphericModel model = new AtmosphericModel(validTime, forecastAge);

			while (true)
			{
				String threadType = reader.ReadString();
				if (threadType == "EndEpoch")
				{
					break;
				}
				else if (threadType == "WindData")
				{
					this.ReadWind(reader, model, region);
				}
				else
				{
					// An unknown record type aborts the whole load through the catch in
					// LoadForecastData.
					throw new NotSupportedException();
				}
			}

			return model;
		}

		private void ReadWind(BinaryReader reader, AtmosphericModel model, EarthClippingRegion region)
		{
			String threadIdentifier = reader.ReadString();
			String levelIdentifier = reader.ReadString();
			double deltaLon = reader.ReadDouble();
			double deltaLat = reader.ReadDouble();
			long dataSize = reader.ReadInt64();
			// The payload is read even when the level is not recognised below, which keeps the
			// reader positioned at the next record.
			byte[] data = reader.ReadBytes((int)dataSize);

			// The counts truncate: a 10-degree span with a step of 0.3 gives 33, not 34.
			int lonCount = (int)((region.FurthestEast - region.FurthestWest) / deltaLon);
			int latCount = (int)((region.FurthestNorth - region.FurthestSouth) / deltaLat);
			WindGrid grid = new WindGrid(
				region.FurthestWest, region.FurthestSouth, lonCount, latCount,
				deltaLon, deltaLat, data);

			// Grids with any other thread or level identifier are built and then dropped.
			if (threadIdentifier == "A")
			{
				if (levelIdentifier == "1000")
					model.WindAltitude1000 = grid;
				else if (levelIdentifier == "2000")
					model.WindAltitude2000 = grid;
				else if (levelIdentifier == "3000")
					model.WindAltitude3000 = grid;
				else if (levelIdentifier == "6000")
					model.WindAltitude6000 = grid;
				else if (levelIdentifier == "9000")
					model.WindAltitude9000 = grid;
				else if (levelIdentifier == "12000")
					model.WindAltitude12000 = grid;
				else if (levelIdentifier == "15000")
					model.WindAltitude15000 = grid;
			}
			else if (threadIdentifier == "F")
			{
				if (levelIdentifier == "100")
					model.WindFL100 = grid;
				else if (levelIdentifier == "120")
					model.WindFL120 = grid;
				else if (levelIdentifier == "140")
					model.WindFL140 = grid;
				else if (levelIdentifier == "160")
					model.WindFL160 = grid;
				else if (levelIdentifier == "180")
					model.WindFL180 = grid;
				else if (levelIdentifier == "200")
					model.WindFL200 = grid;
				else if (levelIdentifier == "220")
					model.WindFL220 = grid;
				else if (levelIdentifier == "240")
					model.WindFL240 = grid;
			}
		}

		/// <summary>
		/// Returns a value indicating whether a specific epoch has been loaded.
		/// </summary>
		/// <param name="epoch">The epoch.</param>
		public bool IsEpochLoaded(DateTime epoch)
		{
			if (epoch.Kind != DateTimeKind.Utc)
				throw new ArgumentException("epoch");

			return loadedModelEpochs.ContainsKey(epoch);
		}

		private bool GetModelEpochsFromDateTime(
			DateTime value,
			out AtmosphericModel epoch1, out AtmosphericModel epoch2, out double percentage)
		{
			if (value.Kind != DateTimeKind.Utc)
				throw new ArgumentException("value");

			epoch1 = epoch2 = null;
			percentage = Double.NaN;

			// Rounds the hour down to a 3-hour slot, e.g. 14:30 gives 12:00, and the next slot is
			// 15:00.
			int hour = value.Hour / 3 * 3;
			DateTime firstEpochTime = new DateTime(value.Year, value.Month, value.Day, hour, 0, 0);

			if (loadedModelEpochs.TryGetValue(firstEpochTime, out epoch1))
			{
				if (loadedModelEpochs.TryGetValue(firstEpochTime.AddHours(3), out epoch2))
				{
					// Fraction of the way from the first slot to the next: 14:30 gives 2.5 / 3 ≈
					// 0.83.
					percentage = (value - firstEpochTime).TotalHours / 3;
					return true;
				}
				else
				{
					// With only the earlier slot loaded, both outputs point to it and the fraction
					// is 0, so no interpolation takes place.
					epoch2 = epoch1;
					percentage = 0;
					return true;
				}
			}
			else if (loadedModelEpochs.TryGetValue(firstEpochTime.AddHours(3), out epoch2))
			{
				// With only the later slot loaded, it is used for both with a fraction of 1.
				epoch1 = epoch2;
				percentage = 1;
				return true;
			}

			// Neither slot is loaded; the outputs stay null and NaN.
			return false;
		}

		/// <summary>
		/// Gets the wind at a specific position, time, and level.
		/// </summary>
		public Garvelix.Mapping.Velocity GetWind(DateTime time, EarthPosition position, Combined level)
		{
			// Need to correct level for invalid level combinations, since no wind values
			// should exist at those points.
			if (level.Type == VerticalPositionType.Altitude && level.Value >= 16000)
				level = Combined.FlightLevel(level.Value / 100);
			else if (level.Type == VerticalPositionType.FlightLevel && level.Value <= 80)
				level = Combined.Altitude(level.Value * 100);

			// Outside a session the query registers no requirements.
			if (inSession)
			{
				if (requirementManager.RegisterInterestedPosition(position))
					sessionChanges = true;

				if (requirementManager.RegisterDateTimeRequirement(time))
					sessionChanges = true;

				if (requirementManager.RegisterLevelRequirement(level))
					sessionChanges = true;
			}

			AtmosphericModel epoch1;
			AtmosphericModel epoch2;
			double percentage;

			// A time whose bracketing slots are not loaded returns Velocity.Invalid instead of
			// throwing.
			if (GetModelEpochsFromDateTime(time, out epoch1, out epoch2, out percentage))
			{
				Garvelix.Mapping.Velocity wind1;
				Garvelix.Mapping.Velocity wind2;

				wind1 = epoch1.GetWind(position, level);
				wind2 = epoch2.GetWind(position, level);
				// Both winds are read at the level after its correction, e.g. altitude 16500
				// becomes FL165 and FL75 becomes altitude 7500.
				return WindGrid.InterpolateWinds(wind1, wind2, percentage);
			}

			return Garvelix.Mapping.Velocity.Invalid;
		}

		/// <summary>
		/// Gets the selected inspection altitude.
		/// </summary>
		public int InspectionAltitude
		{
			get { return inspectionAltitude; }
		}

		/// <summary>
		/// Sets the selected inspection altitude.
		/// </summary>
		/// <param name="value">The altitude.</param>
		/// <param name="registerRequirement">A value indicating whether to register a requirement.</param>
		public void SetInspectionAltitude(int value, bool registerRequirement)
		{
			// Clamped and rounded down: 3456 becomes 3400, -50 becomes 0, 70000 becomes 60000.
			value = Math.Max(value, 0);
			value = Math.Min(value, 60000);
			value = (value / 100) * 100;

			if (value != inspectionAltitude)
			{
				inspectionAltitude = value;
				// Raised only when the rounded value differs, so repeated calls with the same
				// value stay quiet.
				OnInspectionDetailsChanged(EventArgs.Empty);
			}

			if (registerRequirement)
			{
				// The requirement is registered even when the altitude did not change.
				if (requirementManager.RegisterLevelRequirement(new VerticalPosition(value)))
					OnRequirementsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Resets the current model requirements.
		/// </summary>
		public void ResetRequirements()
		{
			// Raises no RequirementsChanged.
			requirementManager.Reset();
		}
	}
}
