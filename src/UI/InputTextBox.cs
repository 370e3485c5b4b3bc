using System;
using System.Windows.Forms;
using System.Drawing;

using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Validates input from a text box to help ensure the data entered is of the correct format (e.g. a number).
	/// </summary>
	internal class InputTextBox : TextBox
	{
		public event EventHandler ProcessValue;

		public InputTextBox()
		{
			// Runs the subclass validity check right away, so the starting empty text is judged
			// before the user types.
			this.EvaluateValidity();
		}

		/// <summary>
		/// Tries to parse a double
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="result">The result.</param>
		/// <returns>True if success, otherwise false</returns>
		protected static bool TryParseDouble(string input, out double result)
		{
			try
			{
				result = double.Parse(input);
				return true;
			}
			catch
			{
				// A failed parse gives NaN, which the Value getters use as the "no value" marker.
				result = double.NaN;
				return false;
			}
		}

		/// <summary>
		/// Tries to parse a float
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="result">The result.</param>
		/// <returns>True if success, otherwise false</returns>
		protected static bool TryParseFloat(string input, out float result)
		{
			try
			{
				result = float.Parse(input);
				return true;
			}
			catch
			{
				result = float.NaN;
				return false;
			}
		}

		public static bool TryParseInt(string text, out int result)
		{
			try
			{
				result = int.Parse(text);
				return true;
			}
			catch
			{
				// A failed parse gives 0 and false, so callers must check the return value rather
				// than the result.
				result = 0;
				return false;
			}
		}

		private bool required = false;

		/// <summary>
		/// Gets or sets a value indicating whether this text box is required.
		/// </summary>
		/// <value><c>true</c> if required; otherwise, <c>false</c>.</value>
		public bool Required
		{
			get
			{
				return this.required;
			}
			set
			{
				if (value != this.required)
				{
					this.required = value;
					this.EvaluateValidity();
				}
			}
		}

		private bool valid = true;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
		protected bool Valid
		{
			get
			{
				return this.valid;
			}
			set
			{
				if (this.valid != value)
				{
					this.valid = value;
					if (!this.Valid)
					{
						// Invalid input is shown as Window colour blended 10% toward red.
						this.BackColor = ColorUtility.InterpolateColors(SystemColors.Window, Color.Red, 0.1f);
					}
					else
					{
						this.BackColor = SystemColors.Window;
					}
				}
			}
		}

		/// <summary>
		/// Evaluates whether the data in the input box is valid
		/// </summary>
		protected virtual void EvaluateValidity()
		{
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.EvaluateValidity();
		}

		protected virtual void OnProcessValue(EventArgs e)
		{
			if (this.ProcessValue != null)
			{
				this.ProcessValue(this, e);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Enter)
			{
				// Marking Enter as handled here, with the carriage return consumed in OnKeyPress,
				// keeps the box from acting on Enter by default. Only ProcessValue runs.
				e.Handled = true;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				this.OnProcessValue(e);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			ScreenUtilities.SetInputPanel(true);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// Losing focus commits the value the same way Enter does, before the input panel is
			// hidden.
			this.OnProcessValue(e);
			ScreenUtilities.SetInputPanel(false);
		}
	}

	/// <summary>
	/// Allows the user to enter integars.
	/// </summary>
	internal class Int32TextBox : InputTextBox
	{
		public Int32TextBox()
		{
		}

		public int Value
		{
			get
			{
				int result;
				if (TryParseInt(this.Text, out result))
				{
					return result;
				}
				// int.MinValue stands for unparsable or empty text. Setting Value to int.MinValue
				// clears the box, so that number itself can never be entered and read back.
				return int.MinValue;
			}
			set
			{
				if (value == int.MinValue)
				{
					this.Text = string.Empty;
				}
				else
				{
					this.Text = value.ToString();
				}
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = this.Value != int.MinValue;
			}
			else
			{
				// When the field is not required, empty text counts as valid, and any other text
				// must parse.
				this.Valid = this.Text.Length == 0 || this.Value != int.MinValue;
			}
		}
	}

	/// <summary>
	/// Allows the user to input doubles
	/// </summary>
	internal class DoubleTextBox : InputTextBox
	{
		public DoubleTextBox()
		{
		}

		public double Value
		{
			get
			{
				double result;
				if (TryParseDouble(this.Text, out result))
				{
					return result;
				}
				return double.NaN;
			}
			set
			{
				if (double.IsNaN(value))
				{
					this.Text = string.Empty;
				}
				else
				{
					this.Text = value.ToString(this.Formatter);
				}
			}
		}

		private string formatter;

		public string Formatter
		{
			get
			{
				return this.formatter;
			}
			set
			{
				this.formatter = value;
				// Re-assigning Value re-formats the current text with the new format string. Text
				// that is unparsable becomes empty because it reads as NaN.
				this.Value = this.Value;
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = !double.IsNaN(this.Value);
			}
			else
			{
				this.Valid = this.Text.Length == 0 || !double.IsNaN(this.Value);
			}
		}
	}

	/// <summary>
	/// Allows the user to enter single precision floats.
	/// </summary>
	internal class FloatTextBox : InputTextBox
	{
		public FloatTextBox()
		{
		}

		public float Value
		{
			get
			{
				float result;
				if (TryParseFloat(this.Text, out result))
				{
					return result;
				}
				return float.NaN;
			}
			set
			{
				if (float.IsNaN(value))
				{
					this.Text = string.Empty;
				}
				else
				{
					this.Text = value.ToString(this.Formatter);
				}
			}
		}

		private string formatter;

		public string Formatter
		{
			get
			{
				return this.formatter;
			}
			set
			{
				this.formatter = value;
				this.Value = this.Value;
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = !float.IsNaN(this.Value);
			}
			else
			{
				this.Valid = this.Text.Length == 0 || !float.IsNaN(this.Value);
			}
		}
	}

	/// <summary>
	/// Allows the user to enter distances.
	/// </summary>
	internal class DistanceTextBox : InputTextBox
	{
		public DistanceTextBox()
		{
			// Entry is limited to 4 characters, so distance text longer than that cannot be typed.
			this.MaxLength = 4;
		}

		public double Distance
		{
			get
			{
				return Aviation.FormattingOptions.Default.ConvertDistanceBack(this.Text);
			}
			set
			{
				this.Text = Aviation.FormattingOptions.Default.FormatDistance(value, false);
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = !double.IsNaN(this.Distance);
			}
			else
			{
				this.Valid = this.Text.Length == 0 || !double.IsNaN(this.Distance);
			}
		}
	}

	internal class SpeedTextBox : InputTextBox
	{
		public SpeedTextBox()
		{
			// Entry is limited to 3 characters, so speed text longer than that cannot be typed.
			this.MaxLength = 3;
		}

		public double Speed
		{
			get
			{
				return Aviation.FormattingOptions.Default.ConvertSpeedBack(this.Text);
			}
			set
			{
				if (double.IsNaN(value))
				{
					this.Text = string.Empty;
				}
				else
				{
					this.Text = Aviation.FormattingOptions.Default.FormatSpeed(value, false);
				}
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = !double.IsNaN(this.Speed);
			}
			else
			{
				this.Valid = this.Text.Length == 0 || !double.IsNaN(this.Speed);
			}
		}
	}

	internal class LevelTextBox : InputTextBox
	{
		public LevelTextBox()
		{
			this.MaxLength = 8;
		}

		public VerticalPosition Level
		{
			get
			{
				try
				{
					return VerticalPosition.FromPlainString(this.Text);
				}
				catch
				{
					// Any parse failure maps to VerticalPosition.Invalid, which the validity check
					// tests for.
					return VerticalPosition.Invalid;
				}
			}
			set
			{
				this.Text = value.ToPlainString();
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = this.Level != VerticalPosition.Invalid;
			}
			else
			{
				this.Valid = this.Text.Length == 0 || this.Level != VerticalPosition.Invalid;
			}
		}
	}

	/// <summary>
	/// Allows the entry of an Earth Position.
	/// </summary>
	internal class PositionTextBox : InputTextBox
	{
		public PositionTextBox()
		{
		}

		public EarthPosition Position
		{
			get
			{
				try
				{
					// Strips degree, minute, second and quote marks before the forgiving parse.
					// For example, 51°30'N becomes 51 30N.
					string s = this.Text.Replace("°", "").Replace("'", "").Replace("\"", "").Replace("‘", "").Replace("“", "");
					EarthPosition p = EarthPosition.ParseForgiving(s);
					return p;
				}
				catch
				{
					return EarthPosition.Unknown;
				}
			}
			set
			{
				this.Text = value.ToPlainString();
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = this.Position != EarthPosition.Unknown;
			}
			else
			{
				this.Valid = this.Text.Length == 0 || this.Position != EarthPosition.Unknown;
			}
		}
	}

	/// <summary>
	/// Allows the entry of a single Velocity as a direction and a speed.
	/// </summary>
	internal class VelocityTextBox : InputTextBox
	{
		public VelocityTextBox()
		{
		}

		public Velocity Velocity
		{
			get
			{
				// This is a velocity as a direction and a speed, separated by a "/", such as "060/100".

				int magnitude;
				// Text before the first "/" must be an integer direction, and text after it must
				// be a speed. For example, "060/100" becomes direction 60 with speed 100 converted
				// back from display units. Text without a "/" is invalid.
				if (this.Text.IndexOf('/') != -1 && TryParseInt(this.Text.Substring(0, this.Text.IndexOf('/')).Trim(), out magnitude))
				{
					double speed = Aviation.FormattingOptions.Default.ConvertSpeedBack(this.Text.Substring(this.Text.IndexOf('/') + 1).Trim());
					if (!double.IsNaN(speed))
					{
						return new Velocity(magnitude, speed);
					}
				}

				return Velocity.Invalid;
			}
			set
			{
				// The direction is padded to three digits, so 60 is shown as "060".
				this.Text = value.Direction.ToString("000") + "/" + Aviation.FormattingOptions.Default.FormatSpeed(value.Speed, false);
			}
		}

		protected override void EvaluateValidity()
		{
			if (this.Required)
			{
				this.Valid = this.Velocity != Velocity.Invalid;
			}
			else
			{
				this.Valid = this.Text.Length == 0 || this.Velocity != Velocity.Invalid;
			}
		}
	}

	/// <summary>
	/// Allows the user to input significant waypoints, or, alternatively, a user waypoint.
	/// </summary>
	internal class WaypointTextBox : InputTextBox
	{
		/// <summary>
		/// Gets or sets the waypoint manager to use to resolve waypoints.
		/// </summary>
		/// <value>The waypoint manager.</value>
		private Aviation.Managers.WaypointManager waypointManager;
		public Aviation.Managers.WaypointManager WaypointManager
		{
			get
			{
				return this.waypointManager;
			}
			set
			{
				if (value != this.waypointManager)
				{
					waypointManager = value;
					// Changing the manager re-applies the autocomplete setup for the current mode.
					if (this.SelectionMode == WaypointTextBoxSelectionMode.Aerodromes)
					{
						this.ConfigureAerodromeAutoComplete();
					}
					else
					{
						this.RemoveAutoComplete();
					}
				}
			}
		}

		private void RemoveAutoComplete()
		{
		}

		/// <summary>
		/// Gets or sets the selection mode.
		/// </summary>
		/// <value>The selection mode.</value>
		private WaypointTextBoxSelectionMode selectionMode;
		public WaypointTextBoxSelectionMode SelectionMode
		{
			get
			{
				return selectionMode;
			}
			set
			{
				if (value != selectionMode)
				{
					this.selectionMode = value;
					if (this.selectionMode == WaypointTextBoxSelectionMode.Aerodromes)
					{
						this.ConfigureAerodromeAutoComplete();
					}
					else
					{
						this.RemoveAutoComplete();
					}
				}
			}
		}

		private static int cachedAerodromeCount = 0;
		private void ConfigureAerodromeAutoComplete()
		{
		}

		public event EventHandler WaypointChanged;

		/// <summary>
		/// Gets or sets the current waypoint.
		/// </summary>
		/// <value>The selected waypoint.</value>
		[System.ComponentModel.DefaultValue(null)]
		public Aviation.Waypoint Waypoint
		{
			get
			{
				return this.waypoint;
			}
			set
			{
				if (value != this.waypoint)
				{
					this.waypoint = value;
					// A resolved waypoint tints the box 10% toward green, and null restores the
					// Window colour.
					this.BackColor = this.waypoint == null ? SystemColors.Window : ColorUtility.InterpolateColors(SystemColors.Window, Color.Green, 0.1f);
					this.OnWaypointChanged(EventArgs.Empty);
					// ignoreEvents stops the text written below from triggering a new search in
					// OnTextChanged. A waypoint that was found by searching keeps the text the
					// user typed.
					if (!this.ignoreEvents)
					{
						this.ignoreEvents = true;
						try
						{
							if (this.Waypoint == null)
							{
								this.Text = string.Empty;
							}
							else
							{
								string s = this.Waypoint.Name;
								Aviation.Aerodrome a = this.Waypoint as Aviation.Aerodrome;
								if (a != null && a.IcaoEntity != null)
								{
									s += " (" + a.IcaoEntity.Identifier + ")";
								}

								this.Text = s;
							}
						}
						finally
						{
							ignoreEvents = false;
						}
					}
				}
			}
		}

		public WaypointTextBox()
		{
		}

		protected virtual void OnWaypointChanged(EventArgs e)
		{
			if (this.WaypointChanged != null)
			{
				this.WaypointChanged(this, e);
			}
		}

		private bool ignoreEvents = false;
		private Aviation.Waypoint waypoint
;
		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.TextChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);

			// Each text edit searches again and replaces Waypoint. An unmatched text sets it to
			// null, and with no manager set the waypoint is always cleared.
			if (!this.ignoreEvents)
			{
				Aviation.Waypoint found = null;

				// Do a search
				if (this.WaypointManager != null)
				{
					switch (this.SelectionMode)
					{
						case WaypointTextBoxSelectionMode.Aerodromes:
							// Only search aerodromes.
							found = this.PerformAerodromeSearch(this.Text);
							break;
						case WaypointTextBoxSelectionMode.AllWaypoints:
							// Search for a waypoint.
							found = this.PerformWaypointSearch(this.Text);
							break;
					}
				}

				// Update the waypoint property
				this.ignoreEvents = true;
				try
				{
					this.Waypoint = found;
				}
				finally
				{
					this.ignoreEvents = false;
				}
			}
		}

		/// <summary>
		/// Performs a search on the waypoints table, by name or identifier
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A waypoint, or null.</returns>
		private Aviation.Waypoint PerformWaypointSearch(string value)
		{
			// Do an identifier search then a name search
			foreach (Aviation.Waypoint w in this.WaypointManager.AllWaypoints)
			{
				// All identifiers are checked before any name, so an identifier match wins over a
				// name match. Comparisons ignore case.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(w.Identifier, value) == 0)
				{
					return w;
				}
			}

			foreach (Aviation.Waypoint w in this.WaypointManager.AllWaypoints)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(w.Name, value) == 0)
				{
					return w;
				}
			}

			return null;
		}

		/// <summary>
		/// Extracts whatever name and identifier information can be found from the text box value.
		/// </summary>
		/// <param name="value">The value the user has typed.</param>
		/// <param name="name">The parsed name.</param>
		/// <param name="identifier">The parsed identifier.</param>
		private void GetNameAndIdentifierFromTypedValue(string value, out string name, out string identifier)
		{
			// Remove any bracketed parts from the end of the string
			int bracketBegin = value.LastIndexOf('(');
			// Splits text of the form "name (ID)" or "ID (name)". An identifier outside the
			// brackets must be upper case. One inside may be all upper or all lower case, and
			// mixed case makes the whole text a name.
			if (bracketBegin != -1 && value.IndexOf(')', bracketBegin) != -1)
			{
				string a = value.Substring(0, bracketBegin).Trim();
				int bracketEnd = value.IndexOf(')', bracketBegin);
				string b = value.Substring(bracketBegin + 1, bracketEnd - bracketBegin - 1).Trim();

				if (a == a.ToUpper() && Aviation.IcaoEntity.IsValidIdentifier(a))
				{
					identifier = a;
					name = b;
				}
				else if (Aviation.IcaoEntity.IsValidIdentifier(b))
				{
					if (b.ToUpper() == b || b.ToLower() == b)
					{
						name = a;
						identifier = b;
					}
					else
					{
						name = value;
						identifier = string.Empty;
					}
				}
				else
				{
					name = value;
					identifier = string.Empty;
				}
			}
			else if (value == value.ToUpper() && Aviation.IcaoEntity.IsValidIdentifier(value))
			{
				identifier = value;
				name = string.Empty;
			}
			else
			{
				identifier = string.Empty;
				name = value;
			}
		}

		/// <summary>
		/// Performs the aerodrome search.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>An aerodrome, or null.</returns>
		private Aviation.Waypoint PerformAerodromeSearch(string value)
		{
			string name, identifier;
			this.GetNameAndIdentifierFromTypedValue(value, out name, out identifier);

			// An identifier is tried first as an ICAO code, then as an aerodrome local identifier,
			// then as a user waypoint identifier. Only after those does the name search run.
			if (identifier.Length != 0)
			{
				// Search by ICAO code
				if (Aviation.IcaoEntity.IsValidIdentifier(identifier))
				{
					// Find aerodromes by ICAO code.
					Aviation.Aerodrome aerodrome = this.WaypointManager.AerodromeManager.FindByIcao(Aviation.IcaoEntity.GetIcaoEntity(identifier));
					if (aerodrome != null)
					{
						return aerodrome;
					}
				}

				// Search for identifiers.
				foreach (Aviation.Aerodrome a in this.WaypointManager.AerodromeManager)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(a.LocalIdentifier, identifier) == 0)
					{
						return a;
					}
				}

				// Search for user waypoints
				foreach (Aviation.UserWaypoint u in this.WaypointManager.UserWaypointManager)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(u.Identifier, identifier) == 0)
					{
						return u;
					}
				}
			}

			// Search for aerodromes by name
			foreach (Aviation.Aerodrome aerodrome in this.WaypointManager.AerodromeManager)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(aerodrome.Name, name) == 0)
				{
					return aerodrome;
				}
			}

			foreach (Aviation.UserWaypoint uw in this.WaypointManager.UserWaypointManager)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(uw.Name, name) == 0)
				{
					return uw;
				}
			}

			// Try and find an ICAO code
			if (name.Length == 4 && Aviation.IcaoEntity.IsValidIdentifier(name))
			{
				// Find aerodromes by ICAO code.
				Aviation.Aerodrome aerodrome = this.WaypointManager.AerodromeManager.FindByIcao(Aviation.IcaoEntity.GetIcaoEntity(name));
				if (aerodrome != null)
				{
					return aerodrome;
				}
			}

			return null;
		}
	}
}
