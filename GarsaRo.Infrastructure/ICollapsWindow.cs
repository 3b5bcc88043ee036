/*
 * Contract for the main window's collapsible right panel and its shadows, tray minimize and
 * restore, and taskbar flashing, with registered clients told of window changes through
 * NotifyStateChanged.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;

namespace GarsaRo.Infrastructure
{
	public interface ICollapsWindow
	{
		#region Commands

		void HideRightPanel();
		void ShowRightPanel();

		void HideRightShadow();
		void ShowRightShadow(double margin);

		void HideRightSmallShadow();
		void ShowRightSmallShadow(double fromBottom);

		void MinToTray();
		void ResFromTray();
		void StartFlash();
		void StopFlash();
		void ResFromTrayOrMin();

		bool IsRightVisible { get; set;}
		bool IsHiding {get; set;}
		bool IsShowing { get; set;}

		void registerClient(ICollapsWindowClient client);
		void unregisterClient(ICollapsWindowClient client);

		#endregion
	}

	public interface ICollapsWindowClient
	{
		/// <summary>
		/// Passes the window state together with the active, expanded and maximized flags, so a
		/// client receives all four values in each call.
		/// </summary>
		void NotifyStateChanged(WindowState state, bool active, bool expanded, bool isMaximized);
	}
}
