/*
 * Edits a working list of cloned data sources in a modal dialog. Add, Edit and Remove change only
 * those copies. After each change Fill rebuilds the rows and reselects one by ID. Nothing here
 * writes back to DataSourceManager; the caller reads DataSources and CurrentDataSource after the
 * dialog ends. Only BaseXmlConnectionDataSource entries can be added or edited, through a nested
 * dialog that keeps asking until both a name and a file are given or it is cancelled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Lists the data sources, and adds, edits and removes local ones, working on copies. The
	/// selected source becomes the current one on OK.
	/// </summary>
	public class DataSourceOptionsWindow : Dialog
	{
		/// <summary>
		/// Clones of the manager's sources, so edits and removals here leave the manager's own
		/// objects untouched.
		/// </summary>
		private readonly List<BaseConnectionDataSource> dataSources;
		/// <summary>
		/// Columns: name, file name (empty for sources that are not XML), and the source object in
		/// column 2, which Selected reads back.
		/// </summary>
		private readonly ListStore store = new ListStore(typeof(string), typeof(string), typeof(object));
		private readonly TreeView list;

		public DataSourceOptionsWindow() : base("Data sources", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			this.dataSources = DataSourceManager.DataSources.Select(d => d.Clone()).ToList();
			this.list = new TreeView(this.store);
			this.list.AppendColumn("Name", new CellRendererText(), "text", 0);
			this.list.AppendColumn("File", new CellRendererText(), "text", 1);
			ScrolledWindow scroll = new ScrolledWindow { HeightRequest = 250, WidthRequest = 520 };
			scroll.Add(this.list);
			Box buttons = new Box(Orientation.Horizontal, 6);
			buttons.PackStart(MakeButton("Add", this.OnAdd), false, false, 0);
			buttons.PackStart(MakeButton("Edit", this.OnEdit), false, false, 0);
			buttons.PackStart(MakeButton("Remove", this.OnRemove), false, false, 0);
			this.ContentArea.PackStart(scroll, true, true, 6);
			this.ContentArea.PackStart(buttons, false, false, 6);
			this.AddButton("Cancel", ResponseType.Cancel);
			this.AddButton("OK", ResponseType.Accept);
			// Preselects the current source by ID; when there is no current source, no row is
			// selected.
			this.Fill(DataSourceManager.DataSource?.ID);
			this.ShowAll();
		}

		public IEnumerable<BaseConnectionDataSource> DataSources => this.dataSources;

		/// <summary>
		/// The selected source, else the copy of the current one.
		/// </summary>
		public BaseConnectionDataSource CurrentDataSource => this.Selected ?? this.dataSources.FirstOrDefault(d => d.ID == DataSourceManager.DataSource?.ID);

		/// <summary>
		/// Returns the very clone held in dataSources, so editing it changes the list entry in
		/// place.
		/// </summary>
		private BaseConnectionDataSource Selected => this.list.Selection.GetSelected(out ITreeModel model, out TreeIter iter) ? (BaseConnectionDataSource)model.GetValue(iter, 2) : null;

		private static Button MakeButton(string label, System.EventHandler clicked)
		{
			Button button = new Button(label);
			button.Clicked += clicked;
			return button;
		}

		private void Fill(System.Guid? selectedId)
		{
			// Rebuilds every row, so old iterators become invalid. A row is selected only if its
			// ID equals selectedId; a null or unknown ID leaves nothing selected.
			this.store.Clear();
			foreach (BaseConnectionDataSource dataSource in this.dataSources)
			{
				TreeIter iter = this.store.AppendValues(dataSource.Name, (dataSource as BaseXmlConnectionDataSource)?.FileName ?? string.Empty, dataSource);
				if (dataSource.ID == selectedId)
				{
					this.list.Selection.SelectIter(iter);
				}
			}
		}

		private void OnAdd(object sender, System.EventArgs args)
		{
			// The new source joins the list only if Edit is accepted. Cancelling drops it, and it
			// is then selected by its ID.
			BaseXmlConnectionDataSource dataSource = new BaseXmlConnectionDataSource { Name = "New data source" };
			if (this.Edit(dataSource))
			{
				this.dataSources.Add(dataSource);
				this.Fill(dataSource.ID);
			}
		}

		private void OnEdit(object sender, System.EventArgs args)
		{
			// A non-XML source or an empty selection does nothing. Edit changes the object only on
			// an accepted OK, so Cancel leaves it as it was.
			if (this.Selected is BaseXmlConnectionDataSource dataSource && this.Edit(dataSource))
			{
				this.Fill(dataSource.ID);
			}
		}

		/// <summary>
		/// The current source and the last one cannot be removed.
		/// </summary>
		private void OnRemove(object sender, System.EventArgs args)
		{
			BaseConnectionDataSource selected = this.Selected;
			// Refused in three cases with the same message: nothing selected, only one source
			// left, or the selection has the current source's ID.
			if (selected == null || this.dataSources.Count == 1 || selected.ID == DataSourceManager.DataSource?.ID)
			{
				UIManager.ShowErrorMessage("The current data source and the last one cannot be removed.");
				return;
			}
			this.dataSources.Remove(selected);
			// The removed row is gone, so the current source is selected again.
			this.Fill(DataSourceManager.DataSource?.ID);
		}

		/// <summary>
		/// Edits the name and file of a local source; both are required.
		/// </summary>
		private bool Edit(BaseXmlConnectionDataSource dataSource)
		{
			// Nested modal dialog owned by this window; it blocks until it is answered.
			using (Dialog dialog = new Dialog("Data source", this, DialogFlags.Modal))
			{
				Entry txtName = new Entry { Text = dataSource.Name ?? string.Empty };
				Entry txtFile = new Entry { Text = dataSource.FileName ?? string.Empty, WidthChars = 50 };
				Button browse = MakeButton("Browse", (s, e) =>
				{
					using (FileChooserDialog chooser = new FileChooserDialog("Data source file", dialog, FileChooserAction.Save, "Cancel", ResponseType.Cancel, "OK", ResponseType.Accept))
					{
						// The Save action lets the user name a file that does not exist yet. With
						// overwrite confirmation off, choosing an existing file raises no prompt.
						chooser.DoOverwriteConfirmation = false;
						if (chooser.Run() == (int)ResponseType.Accept)
						{
							txtFile.Text = chooser.Filename;
						}
						chooser.Destroy();
					}
				});
				Grid grid = new Grid { RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };
				grid.Attach(new Label("Name") { Xalign = 0 }, 0, 0, 1, 1);
				grid.Attach(txtName, 1, 0, 2, 1);
				grid.Attach(new Label("File") { Xalign = 0 }, 0, 1, 1, 1);
				grid.Attach(txtFile, 1, 1, 1, 1);
				grid.Attach(browse, 2, 1, 1, 1);
				dialog.ContentArea.PackStart(grid, true, true, 0);
				dialog.AddButton("Cancel", ResponseType.Cancel);
				dialog.AddButton("OK", ResponseType.Accept);
				dialog.ShowAll();
				bool accepted = false;
				// After the error message Run is called again, so the dialog stays open. Any
				// response other than Accept (Cancel or closing the window) ends the loop with
				// accepted false and leaves the source unchanged.
				while (dialog.Run() == (int)ResponseType.Accept)
				{
					if (string.IsNullOrWhiteSpace(txtName.Text) || string.IsNullOrWhiteSpace(txtFile.Text))
					{
						UIManager.ShowErrorMessage("The name and the file are required.");
						continue;
					}
					dataSource.Name = txtName.Text.Trim();
					// Relative paths become absolute against the process's current directory; for
					// example, "data.xml" becomes that directory joined with data.xml.
					dataSource.FileName = System.IO.Path.GetFullPath(txtFile.Text.Trim());
					accepted = true;
					break;
				}
				// Destroyed here before leaving the using block, which then disposes it.
				dialog.Destroy();
				return accepted;
			}
		}
	}
}
