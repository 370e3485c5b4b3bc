/*
 * At load, takes a synchronized snapshot of the log as an array and lists it in reverse array
 * order. Each row shows the time and the text in the medium reading font, coloured by severity. An
 * empty log shows a single placeholder row instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Message = Garvelix.Aviation.Message;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Shows the messages of the message log, newest first: errors in red, warnings in orange and
	/// information in black.
	/// </summary>
	internal class MessagesWindow : ScaledUIControl
	{
		MessageLog messageLog;
		SimpleList list;

		public MessagesWindow(MessageLog messageLog)
		{
			this.messageLog = messageLog;
			this.Title = "Messages";

			list = new SimpleList { Dock = DockStyle.Fill };
			Controls.Add(list);
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Message[] messages = messageLog.GetMessagesSynchronized();
			List<SimpleListItem> items = new List<SimpleListItem>();
			if (messages.Length == 0)
				items.Add(new TextListItem("There are no messages."));

			float fontSize = FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Medium);
			// Walking backward puts the array's last message at the top of the list.
			for (int i = messages.Length - 1; i >= 0; i--)
			{
				Message message = messages[i];
				// The time is shown on the 24-hour clock, for example 14:05:09, with two spaces
				// before the text.
				items.Add(new TextListItem(message.Time.ToString("HH:mm:ss") + "  " + message.Text, fontSize, GetColor(message.Severity)));
			}
			list.SetItems(items);
		}

		static Color GetColor(MessageSeverity severity)
		{
			switch (severity)
			{
				case MessageSeverity.Error:
					return Color.Red;
				case MessageSeverity.Warning:
					return Color.DarkOrange;
				// Any severity other than error or warning, information included, is drawn in
				// black.
				default:
					return Color.Black;
			}
		}
	}
}
