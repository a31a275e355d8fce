using System;
using System.ComponentModel;
using System.Windows;

using Morph.CSContracts.Util;

using App.Controls;

//++++
/// <summary>
/// Class to handle asynchronous checging for an application update.
/// </summary>
abstract partial class UpdateCheckerBase
{
	//*+*+*+
	#region Fields and Properties

	private BackgroundWorker webAccessWorker;

	/// <summary>
	/// The window class that is used to show version interaction.
	/// </summary>
	private UpdateDialog versionCheckWindow;

	#endregion Fields and Properties

	protected UpdateCheckerBase()
	{
	}

	#region Public Methods
	//*+*+*+

	/// <summary>
	/// Called after each check, so that the settings can be saved.
	/// </summary>
	protected abstract void OnCheckFinished();

	/// <summary>
	/// Called when an error occurs during a check.
	/// </summary>
	/// <param name="ex"></param>
	protected virtual void HandleError(Exception ex)
	{
	}

	/// <summary>
	/// Called just before a background check is started.
	/// </summary>
	protected virtual void OnCheckStarting()
	{
	}

	/// <summary>
	/// Method to check for background update, at most once a day.
	/// </summary>
	public void CheckForUpdates()
	{
		//++++
		try
		{
			//++++
			// Determine if a check was already done today.
			//
			if (this.VersionDetails.GetLastCheckDate().HasValue)
			{
				// Only the date parts are compared, so at most one automatic check starts per
				// local calendar day.
				if (this.VersionDetails.GetLastCheckDate().Value.Date == DateTime.Now.Date)
					return;
			}
			//++++
			// If the action is .Manual then no automated checks will be done.
			//
			if (this.VersionDetails.GetMode() == UpdateMode.Manual)
				return;

			// Let derived classes prepare for the check.
			//
			this.OnCheckStarting();

			// Start loading the latest version information now.
			//
			this.StartWebUpdateCheck();
		}

		catch (Exception ex)
		{
			//++++
			this.HandleError(ex);
		}
		finally
		{
			// Every check this triggers should include an update to the settings.
			//
			this.VersionDetails.SetLastCheckDate(DateTime.Now.Date);

			// This runs even when the check was skipped or failed, and before the background
			// result arrives, so the date is recorded once per call whatever the outcome.
			this.OnCheckFinished();
		}//finally
	}//CheckForUpdates

	//..............................

	/// <summary>
	/// Start a background thread to check if the webpage version is newer than this app.
	/// if it is, we show a window.
	/// </summary>
	private void StartWebUpdateCheck()
	{
		//++++
		this.webAccessWorker = 
			new BackgroundWorker()
			{
				//++++
				WorkerReportsProgress = false,
				WorkerSupportsCancellation = false
			};
		// Both handlers share a name, and the delegate type selects the overload. This one runs on
		// the worker thread, catches its own errors and leaves Result null on failure.
		this.webAccessWorker.DoWork += 
			this.DoBackgroundWebUpdateCheck;
		// BackgroundWorker raises this on the synchronization context captured when RunWorkerAsync
		// is called. Started from the UI thread, ProcessFeed and the dialog creation therefore run
		// on the UI thread.
		this.webAccessWorker.RunWorkerCompleted +=
			this.DoBackgroundWebUpdateCheck;

		// Start it.
		//
		this.webAccessWorker.RunWorkerAsync();
	}//StartWebUpdateCheck

	//..............................

	/// <summary>
	/// Do the web work on a backbround thread.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void DoBackgroundWebUpdateCheck(object sender, DoWorkEventArgs e)
	{
		//++++
		try
		{
			// Do the web stuff.
			//
			e.Result =
				HelperUtil.GetWebString(
					this.UpdateCheckUrl + 
					WpfUtil.GetApplicationVersionStringShort());

		}

		catch (Exception ex)
		{
			//++++
			this.HandleError(ex);
		}

	}//DoBackgroundWebUpdateCheck

	//..............................

	/// <summary>
	/// Handle the RunWorkerCompleted event.
	/// This is the asynchronous equivalent of a button push handler.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void DoBackgroundWebUpdateCheck(object sender, RunWorkerCompletedEventArgs e)
	{
		//++++
		try
		{
			//++++
			// If necessary, show the window to allow updating.
			//
			if (e.Result != null)
				this.ProcessFeed(e.Result.ToString());
		}
		catch (Exception ex)
		{
			//++++
			this.HandleError(ex);
		}
	}//DoBackgroundWebUpdateCheck

	//..............................

	/// <summary>
	/// Method to finally get the web update and display the window.
	/// </summary>
	/// <param name="webUpdateXml"></param>
	protected virtual void ProcessFeed(String webUpdateXml)
	{
		//++++
		// Update from the web.
		//
		UpdateInfo webVersions = null;
		// Staying false covers Manual mode, any other mode and a failed parse, so none of these
		// shows a window.
		var needToUpdate = false;
		try
		{
			//++++
			webVersions = new ProfileCollection(webUpdateXml).FindForArchitecture();

			if (this.VersionDetails.GetMode() == UpdateMode.AutoBugFixes)
			{
				needToUpdate = webVersions.IsNewerThanApp();
			}
			else if (this.VersionDetails.GetMode() == UpdateMode.AutoNewVersions)
			{
				needToUpdate = webVersions.IsNewerMinor();
			}

			// Has the user chosen to skip this version?
			//
			if (needToUpdate && (webVersions.FormatVersion() == this.VersionDetails.GetSkippedVersion()))
				needToUpdate = false;
		}

		catch (Exception ex)
		{
			//++++
			this.HandleError(ex);
		}

		// If the web version was newer, show a preemptive dialog.
		//
		if (needToUpdate && (webVersions != null))
		{
			// The null check covers a parse that threw before webVersions was assigned.
			this.ShowMainUpdateWindow(webVersions);
		}
	}//ProcessFeed

	//..............................

	/// <summary>
	/// Method to display the update window.
	/// </summary>
	public void ShowUpdates()
	{
		//++++
		// If the window already exists, then just show it.
		//
		if (this.versionCheckWindow != null)
		{
			// An open dialog is only focused. No new web request is made and its contents are not
			// refreshed.
			this.versionCheckWindow.Focus();
		}
		else
		{
											
			// Get the information for the next version from the web.
			//
			UpdateInfo	nextVersion = null;
			// Unlike CheckForUpdates, this fetch is synchronous and blocks the calling thread
			// until the web request returns.
			try
			{
				//++++
				var versionCheckBuilder =
					new ProfileCollection(
						HelperUtil.GetWebString(
							this.UpdateCheckUrl +
							WpfUtil.GetApplicationVersionStringShort()));
				nextVersion = versionCheckBuilder.FindForArchitecture();
			}
			catch (Exception ex)
			{
				//++++
				this.HandleError(ex);
			}//catch
			finally
			{
				// Every check this triggers should include an update to the settings.
				//
				this.VersionDetails.SetLastCheckDate(DateTime.Now.Date);

				// A manual check also stamps today's date, which suppresses the automatic check
				// for the rest of the day.
				this.OnCheckFinished();
			}//finally

			// Show the window, even when no newer version is known.
			//
			this.ShowMainUpdateWindow(nextVersion);
		}//else -- new instance of window
	}//ShowUpdates

	//..............................

	/// <summary>
	/// Method to act on the window closing.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnApplicationVersionWindowClosed(object sender, EventArgs e)
	{
		//++++
		// Clear this for a subsequent check.
		//
		this.versionCheckWindow = null;
	}//OnApplicationVersionWindowClosed

	//..............................

	/// <summary>
	/// Method to start the show on the WPF main window used to show version information.
	/// </summary>
	/// <param name="nextUpdate"></param>
	private void ShowMainUpdateWindow(UpdateInfo nextUpdate)
	{
		//++++
		// Make a new window and show it.
		//
		this.versionCheckWindow = new UpdateDialog(this.VersionDetails, AppStartup.OpenReleaseNotes);
		this.versionCheckWindow.Owner = this.MainApplicationWindow;
		// Clearing the field on close lets the next ShowUpdates build a new dialog instead of
		// focusing a closed one.
		this.versionCheckWindow.Closed += this.OnApplicationVersionWindowClosed;
		// nextVersion may be null when the fetch or parse failed, and the dialog still opens.
		this.versionCheckWindow.ShowResult(nextUpdate);
	}//ShowMainUpdateWindow

	#endregion Public Methods
}//UpdateCheckerBase
