using System;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.Mapping.Managers;
using System.Runtime.CompilerServices;
using Garvelix.PelroZo.Navigation;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A menu item that removes a turningpoint from its journey.
	/// </summary>
	class DeleteTurningpointMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private Turningpoint turningpoint;

		public DeleteTurningpointMenuItem(ApplicationEnvironment environment, Turningpoint turningpoint)
		{
			this.environment = environment;
			this.turningpoint = turningpoint;

			Text = LanguageStrings.ButtonRemoveWaypoint;
		}

		protected override void OnActivate(EventArgs e)
		{
			base.OnActivate(e);

			// A route point with no journey is left as it is.
			if (turningpoint.Journey != null)
				turningpoint.Journey.DeleteTurningpoint(turningpoint, true);
		}
	}

	/// <summary>
	/// An menu that lets the user inspect a particular entity that is displayed at a certain point.
	/// </summary>
	class InspectMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private Entity entity;

		/// <summary>
		/// Initializes a new map context entity.
		/// </summary>
		/// <param name="entity">The entity to allow the user to inspect.</param>
		public InspectMenuItem(ApplicationEnvironment environment, Entity entity)
		{
			this.environment = environment;
			this.entity = entity;

			string label = entity.ToString(EntityInformationFormattingType.NameOnly) + " Info";

			Text = label;
		}

		protected override void OnActivate(EventArgs e)
		{
			base.OnActivate(e);

			string header;
			string message;

			StripEntityInformation(entity.ToString(EntityInformationFormattingType.Multiline), out header, out message);

			FlightDisplay display = environment.Interface.FlightDisplay;

			display.ShowDismissableMessage(header, message);
		}

		/// <summary>
		/// Strips 'friendly' information from the entity information.
		/// </summary>
		public static void StripEntityInformation(string information, out string header, out string message)
		{
			// The first line becomes the header and the rest becomes the message; without a line
			// break the whole text is the header and the message is empty.
			int index = information.IndexOf("\r\n");

			if (index == -1)
			{
				header = information;
				message = String.Empty;
			}
			else
			{
				header = information.Substring(0, index);
				message = information.Substring(index + 2);
			}
		}
	}
}
