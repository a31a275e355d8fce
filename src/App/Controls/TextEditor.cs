using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Controls {
	/// <summary>
	/// Represents a text box where the user can specify a path to a file.  An open button allows a file dialog to be shown to assist in entering a filename.
	/// </summary>
	internal sealed class TextEditor : TextBox {
		#region Private field declarations

		/// <summary>
		/// Indicates if the file dialog is a save dialog instead of an open dialog.
		/// </summary>
		private bool isSaveMode;

		/// <summary>
		/// Indicates if wildcard characters are accepted in the path.
		/// </summary>
		private bool allowWildcards;

		/// <summary>
		/// The event that is signalled when the path on the control has changed.
		/// </summary>
		private EventHandler pathChanged;

		/// <summary>
		/// The title of the file dialog box shown when the open button is clicked.
		/// </summary>
		private string dialogTitle = string.Empty;

		/// <summary>
		/// The default extension used by the file dialog box shown when the open button is clicked.
		/// </summary>
		private string defaultExtension = ResourceStrings.GetString(1641162909);

		/// <summary>
		/// The filter used by the file dialog box shown when the open button is clicked.
		/// </summary>
		private string filter = ResourceStrings.GetString(1641162999);

		/// <summary>
		/// Indicates if the file dialog box shown when the open button is clicked requires an existing file.
		/// </summary>
		private bool checkFileExists = true;

		/// <summary>
		/// Indicates if the open button is visible.
		/// </summary>
		private bool showBrowseButton = true;

		/// <summary>
		/// The icon shown when the path is not relative to the initial directory.
		/// </summary>
		private ImageSource absoluteIcon = ImageLoader.Load(ResourceStrings.GetString(1641163000));

		/// <summary>
		/// The icon shown when the path is relative to the initial directory.
		/// </summary>
		private ImageSource relativeIcon = ImageLoader.Load(ResourceStrings.GetString(1641162965));

		/// <summary>
		/// The base directory on which FileName is relative.
		/// </summary>
		private string initialDirectory = string.Empty;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the TextEditor class.
		/// </summary>
		public TextEditor() {
			// use the custom style
			Template = (ControlTemplate)FindResource(ResourceStrings.GetString(1641162790));
		}
		public string GetDialogTitle() {
			return dialogTitle;
		}
		public void SetDialogTitle(string title) {
			dialogTitle = title;
		}
		public string GetDefaultExtension() {
			return defaultExtension;
		}
		public void SetDefaultExtension(string extension) {
			defaultExtension = extension;
		}
		public bool IsSaveMode {
			get { return isSaveMode; }
			set { isSaveMode = value; }
		}
		public string Filter {
			get { return filter; }
			set { filter = value; }
		}
		#endregion
		public bool GetAllowWildcards() {
			return allowWildcards;
		}
		public void SetAllowWildcards(bool value) {
			allowWildcards = value;
		}
		public bool GetCheckFileExists() {
			return checkFileExists;
		}
		public void SetCheckFileExists(bool value) {
			checkFileExists = value;
		}

		#region Event methods

		/// <summary>
		/// Performs necessary initialization after the control's template has been applied
		/// </summary>
		public override void OnApplyTemplate() {
			// ...hook up the mouse event handlers for our custom controls that show on top of the text box.
			Border openButton = (Border)GetTemplateChild(ResourceStrings.GetString(1641162815));
			// Template parts may be absent, so each one is wired only if found.
			if(openButton != null) {
				openButton.MouseLeftButtonUp += OpenButtonMouseLeftButtonUp;
				openButton.ToolTip = ResourceStrings.GetString(1641162774);
			}
			Border convertButton = (Border)GetTemplateChild(ResourceStrings.GetString(1641162869));
			if(convertButton != null) {
				convertButton.MouseLeftButtonUp += ConvertButtonMouseLeftButtonUp;
				convertButton.ToolTip = ResourceStrings.GetString(1641162828);
			}
			// The icon is set here as well, since text set before the template existed had no
			// image to update.
			SetButtonImage();

			// NOTE:  call below needs to be at the bottom since we are overriding OnApplyTemplate
			base.OnApplyTemplate();
		}
		/// <summary>
		/// Process keystroke events.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			// F4 browses and Return announces the path without validating it. The base handler
			// still runs for both keys.
			if(e.Key == Key.F4) {
				Browse();
			}
			else if(e.Key == Key.Return) {
				OnPathChanged(EventArgs.Empty);
			}
			base.OnKeyDown(e);
		}
		/// <summary>
		/// Process the text being changed.
		/// </summary>
		protected override void OnTextChanged(TextChangedEventArgs e) {
			// should check the file name whenever the text changes
			SetButtonImage();
			base.OnTextChanged(e);
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Opens the file dialog so the user can select a file.
		/// </summary>
		public void Browse() {
			// ShowBrowseButton is passed as makeRelative, so hiding the open button also stops
			// relative resolution in the dialog.
			string filename = ShowFileDialog(IsSaveMode, ShowBrowseButton, GetInitialDirectory(),
				GetDialogTitle(), GetDefaultExtension(), FileName, GetCheckFileExists(), Filter, Window.GetWindow(this));
			// A cancelled dialog leaves the text alone and raises no event.
			if(!string.IsNullOrEmpty(filename)) {
				FileName = filename;
				OnPathChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the absolute or relative path to a file.
		/// </summary>
		public string FileName {
			// Trimming means a whitespace-only entry counts as empty in every check. The setter
			// stores the text as given.
			get { return Text.Trim(); }
			set { Text = value; }
		}
		public string GetInitialDirectory() {
			return initialDirectory;
		}
		public void SetInitialDirectory(string directory) {
			initialDirectory = directory;
			// The icon depends on the base directory, so it must be refreshed whenever the base
			// changes.
			SetButtonImage();
		}
		/// <summary>
		/// Gets or sets if the open button is visible or hidden.
		/// </summary>
		public bool ShowBrowseButton {
			get { return showBrowseButton; }
			set {
				showBrowseButton = value;
				SetOpenButton();
			}
		}


		#endregion

		#region Private properties and methods
		/// <summary>
		/// Converts the path between its absolute and its relative form based on the initial directory.
		/// </summary>
		private void ConvertPath() {
			// With nothing to convert, there is no error either.
			if(string.IsNullOrEmpty(FileName)) {
				return;
			}
			// A relative form is meaningless without a base, so the user is told instead of the
			// path being left unchanged.
			if(string.IsNullOrEmpty(GetInitialDirectory())) {
				MessageDialogs.ShowError(ResourceStrings.GetString(1641162664), this);
				return;
			}
			// UNC paths are never converted, and no error is shown for them.
			if(FileSystemUtil.PathIsUNC(FileName) || FileSystemUtil.PathIsUNC(GetInitialDirectory())) {
				return;
			}
			if(!IsValidPath(FileName, GetAllowWildcards())) {
				MessageDialogs.ShowError(ResourceStrings.GetString(1641162694), this);
				return;
			}
			// Paths that start with this prefix are left in their current form.
			if(FileName.StartsWith(ResourceStrings.GetString(1641162549))) {
				return;
			}
			// Any conversion failure is shown to the user and does not propagate. On failure,
			// FileName keeps its previous value.
			try {
				if(Path.IsPathRooted(FileName)) {
					FileName = PathResolver.GetRelativePath(FileName, GetInitialDirectory());
				} else {
					// Path.GetDirectoryName drops the last segment of the base, so the path
					// resolves against its parent. For example, base "C:\proj\doc.xml" and
					// "data\in.csv" give "C:\proj\data\in.csv". Uri also collapses ".." segments.
					Uri u = new Uri(Path.Combine(Path.GetDirectoryName(GetInitialDirectory()), FileName));
					// AbsolutePath is escaped (a space becomes "%20"), so it must be unescaped
					// before it is shown as a file path.
					string absolutePath = Uri.UnescapeDataString(u.AbsolutePath);
					FileName = absolutePath.Replace('/', '\\');
				}
			}
			catch(UriFormatException) {
				MessageDialogs.ShowError(ResourceStrings.GetString(1641162556), this);
			}
			catch(Exception ex) {
				MessageDialogs.ShowError(ex.Message, this);
			}
		}
		/// <summary>
		/// Set the icon that indicates that the file specified is a relative path or an absolute one.
		/// </summary>
		private void SetButtonImage() {
			// get the correct icon to display for the text box
			ImageSource icon = string.IsNullOrEmpty(GetInitialDirectory()) || string.IsNullOrEmpty(FileName) || !IsValidPath(FileName, GetAllowWildcards()) || Path.IsPathRooted(FileName)
				? absoluteIcon : relativeIcon;
			// Applying the template first lets this run before the control loads. Otherwise
			// GetTemplateChild would return null and the icon would never be set.
			ApplyTemplate();
			System.Windows.Controls.Image i = (System.Windows.Controls.Image)GetTemplateChild(ResourceStrings.GetString(1641162604));
			if(i != null) {
				i.Source = icon;
			}
		}
		/// <summary>
		/// Shows or hides the button border depending on whether the button is enabled.
		/// </summary>
		private void SetOpenButton() {
			// This applies the template for the same reason as SetButtonImage, so the setter works
			// before the control loads.
			ApplyTemplate();
			Border openButton = (Border)GetTemplateChild(ResourceStrings.GetString(1641162815));
			if(openButton != null) {
				WpfUtil.SetVisibility(ShowBrowseButton, openButton);
			}
		}
		/// <summary>
		/// Validates the path and shows an error to the user if it is missing or invalid.
		/// </summary>
		public bool ValidateForDialog(bool pathRequired, Action onInvalid) {
			// A missing path is an error only when pathRequired is true. onInvalid runs before focus and the
			// message are shown.
			if(pathRequired && string.IsNullOrEmpty(FileName)) {
				if(onInvalid != null) {
					onInvalid();
				}
				Focus();
				MessageDialogs.ShowError(ResourceStrings.GetString(1641162575), this);
				return false;
			}
			// This check also runs on an empty path when pathRequired is false, and it passes there.
			if(!IsValidPath(FileName, GetAllowWildcards())) {
				if(onInvalid != null) {
					onInvalid();
				}
				Focus();
				MessageDialogs.ShowError(ResourceStrings.GetString(1641162403), this);
				return false;
			}
			return true;
		}

		#endregion

		#region Public events

		public void AddPathChanged(EventHandler handler) {
			EventHandler current = pathChanged;
			EventHandler expected;
			// The loop retries until the swap replaces the exact delegate it combined from, so a
			// concurrent add or remove is never lost.
			do {
				expected = current;
				EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
				current = Interlocked.CompareExchange(ref pathChanged, combined, expected);
			} while(current != expected);
		}

		public void RemovePathChanged(EventHandler handler) {
			EventHandler current = pathChanged;
			EventHandler expected;
			do {
				expected = current;
				EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
				current = Interlocked.CompareExchange(ref pathChanged, remaining, expected);
			} while(current != expected);
		}
		/// <summary>
		/// Raises the path changed event.
		/// </summary>
		protected void OnPathChanged(EventArgs e) {
			// Reading the field once means a handler removed mid-call cannot cause a null invoke.
			// With no subscribers nothing happens.
			pathChanged?.Invoke(this, e);
		}
		#endregion
		#region Static methods

		/// <summary>
		/// Opens the file dialog so the user can select a file
		/// NOTE:  This method also handles the case where the path is relative to the base directory
		///        and converts the selected path back to a relative path
		/// </summary>
		/// <param name="saveMode">true to show a save dialog; false to show an open dialog.</param>
		/// <param name="makeRelative">true to resolve the path against the base directory.</param>
		/// <param name="baseDirectory">The directory on which relative paths are based.</param>
		/// <param name="title">The title of the dialog.</param>
		/// <param name="defaultExtension">The default extension of the dialog.</param>
		/// <param name="filename">The path to pre-fill the dialog with; otherwise an empty string.</param>
		/// <param name="checkFileExists">true if users can only select existing file names.</param>
		/// <param name="filter">The file filter to apply; otherwise an empty string.</param>
		/// <param name="owner">The window that owns the dialog.</param>
		/// <returns>Returns a string containing the user selected path; otherwise an empty string.</returns>
		/// <remarks>The filter string consists of value pairs. A filter pair consists of a description of the filter, a vertical bar (|), and the filter pattern. Separate filter pairs with a vertical bar. "JPEG Files (*.jpg)|*.jpg|All Files (*.*)|*.*"</remarks>
		public static string ShowFileDialog(bool saveMode, bool makeRelative, string baseDirectory, string title, string defaultExtension, string filename, bool checkFileExists, string filter, Window owner) {
			// make the path absolute before handing it to the dialog
			if(makeRelative && !string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(baseDirectory)) {
				try {
					if(IsValidPath(filename, false) && !Path.IsPathRooted(filename) && !FileSystemUtil.PathIsUNC(filename) && !FileSystemUtil.PathIsUNC(baseDirectory) && !filename.StartsWith(ResourceStrings.GetString(1641162549))) {
						// This mirrors ConvertPath, so the dialog opens at the same absolute
						// location that the convert button would produce.
						Uri u = new Uri(Path.Combine(Path.GetDirectoryName(baseDirectory), filename));
						filename = Uri.UnescapeDataString(u.AbsolutePath);
						filename = filename.Replace('/', '\\');
					}
				}
				catch(Exception) {
				}
			}
			string result;
			if(saveMode) {
				// The save dialog always gets true here, whatever checkFileExists holds.
				result = FileDialogs.ShowSaveDialog(filter, title, defaultExtension, filename, true, owner);
			} else {
				result = FileDialogs.ShowOpenDialog(filter, title, defaultExtension, filename, checkFileExists, owner);
			}
			// The non-short-circuit & still only converts when a path came back and makeRelative
			// is true. A cancelled dialog returns empty and stays empty.
			if(!string.IsNullOrEmpty(result) & makeRelative) {
				result = PathResolver.GetRelativePath(result, baseDirectory);
			}
			return result;
		}
		/// <summary>
		/// Validates a path segment.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <param name="allowWildcard">False to reject '*' in the path; true to accept it.</param>
		/// <returns>Returns true if the path is valid; otherwise returns false.</returns>
		public static bool IsValidPath(string path, bool allowWildcard) {
			// '?' is always rejected, and only '*' depends on allowWildcard. The path must not be
			// null. An empty path counts as valid.
			bool good = path.IndexOfAny(Path.GetInvalidPathChars()) < 0 && path.IndexOf('?') < 0;
			if(good && !allowWildcard) {
				// NOTE: GetInvalidPathChars doesn't include '*' in the list of invalid chars
				good = path.IndexOf('*') < 0;
			}
			return good;
		}

		#endregion

		#region delegate and eventhandlers methods

		private void OpenButtonMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			Browse();
		}

		private void ConvertButtonMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			ConvertPath();
		}

		#endregion


	}
}
