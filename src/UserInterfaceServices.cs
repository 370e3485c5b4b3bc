using System;
using System.Windows.Forms;
using Garvelix.Aviation;

namespace Garvelix.PelroZo
{
	
	/// <summary>
	/// Provides services that the aviation business logic uses.
	/// </summary>
	/// <remarks><para>Currently only displaying message boxes.</para></remarks>
	internal class UserInterfaceServices
	{
		
		/// <summary>
		/// A singleton instance of this class. Overridable by external code.
		/// </summary>
		private static UserInterfaceServices instance;
		
		/// <summary>
		/// Displays an information message box.
		/// </summary>
		/// <param name="message">message to display in the message box.</param>
		public void ShowMessage(string message)
		{
			// The caption comes from the application's product name so every dialog shown through
			// this class carries the same title.
			MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}
		
		/// <summary>
		/// Displays a warning message box.
		/// </summary>
		/// <param name="message">message to display in the message box.</param>
		public void ShowWarningMessage(string message)
		{
			MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}
		
		
		/// <summary>
		/// Displays a warning message box.
		/// </summary>
		/// <param name="message">message to display in the message box.</param>
		public void ShowErrorMessage(string message)
		{
			// This uses the warning icon, so error and warning dialogs look the same to the user.
			MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Displays a question in a message box with Yes and No
		/// options. You may provide actions to
		/// be executed when the message box is closed.
		/// </summary>
		/// <param name="message">The text to display.</param>
		/// <param name="yesAction">Action to execute if the user
		/// clicked on Yes. May be null.</param>
		/// <param name="noAction">Action to execute if the user
		/// clicked on No. May be null.</param>
		public void ShowYesNo(string message, PelroZoAction yesAction, PelroZoAction noAction)
		{
			// Any result other than Yes, including closing the box, runs the No action.
			if(MessageBox.Show(message, ApplicationEnvironment.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				if(yesAction != null)
				{
					yesAction();
				}
			}
			else if(noAction != null)
			{
				noAction();
			}
		}
		
		
		
		/// <summary>
		/// Displays a question in a message box with Yes and No
		/// options. You may provide an action to
		/// be executed if Yes has been clicked.
		/// </summary>
		/// <param name="message">The text to display.</param>
		/// <param name="yesAction">Action to execute if the user
		/// clicked on Yes.</param>
		public void ShowYesNo(string message, PelroZoAction yesAction)
		{
			// Passing null as the No action means declining does nothing.
			ShowYesNo(message, yesAction, null);
		}
		
		
		/// <summary>
		/// Gets or sets an instance of this class that all other
		/// classes will use.
		/// </summary>
		public static UserInterfaceServices Instance
		{
			// There is no default instance; something must set this before first use, or every
			// access throws.
			get
			{
				if(instance == null)
				{
					throw new InvalidOperationException();
				}
				return instance;
			}
			
			set
			{
				// Null is rejected so the getter never has to hand out a null instance.
				if(value == null)
				{
					throw new InvalidOperationException();
				}
				instance = value;
			}
		}
	}
}
