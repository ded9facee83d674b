using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using System;
using System.Windows.Input;

namespace MagiCloud.Connect.AutoCAD
{
	/// <summary>
	/// Associates the event to the commands of the ribbon buttons
	/// </summary>
	public class AutoCADCommandHandler : ICommand
	{
		#region ICommand Members

		/// <summary>
		/// Subscriptions are ignored, so the ribbon never re-queries CanExecute; the value read at
		/// binding time stays in effect.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { /* ICommand implementation not supported */ }
			remove { /* ICommand implementation not supported */ }
		}

		public bool CanExecute(object parameter)
		{
			// Only named ribbon buttons can run.
			return parameter is RibbonButton && !string.IsNullOrEmpty((parameter as RibbonButton).Name);
		}

		/// <summary>
		/// Send the command to AutoCAD
		/// </summary>
		/// <param name="parameter">The RibbonButton clicked</param>
		public void Execute(object parameter)
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			// With no drawing open there is no document to send the command to.
			if (parameter is RibbonButton && doc != null)
			{
				RibbonButton button = parameter as RibbonButton;
				// The trailing space ends the command at the prompt; the first true makes the
				// command run in the active document.
				doc.SendStringToExecute(string.Concat(button.CommandParameter, " "), true, false, false);
			}
		}

		#endregion
	}
}
