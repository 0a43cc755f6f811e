using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
	/// <summary>
	/// Remembers which rows of a tree are expanded, by folder path, in the options, so a reload, a
	/// cleared filter or the next run shows them expanded again. Each tree and data source has its
	/// own state.
	/// </summary>
	public class ConnectionTreeStateHelper
	{
		private readonly ConnectionTreeView tree;

		public ConnectionTreeStateHelper(ConnectionTreeView tree)
		{
			this.tree = tree;
		}

		private string Key => this.tree.Name + "|" + DataSourceManager.DataSource?.ID;

		public void SaveState()
		{
			List<string> paths = new List<string>();
			this.tree.Model?.Foreach((model, path, iter) =>
			{
				if (this.tree.GetRowExpanded(path))
				{
					paths.Add(RowKey(model, iter));
				}
				return false;
			});
			List<TreeState> states = OptionManager.Options.TreeStates;
			states.RemoveAll(s => s.Key == this.Key);
			states.Add(new TreeState { Key = this.Key, Expanded = paths.ToArray() });
		}

		/// <summary>
		/// Answers false when no state was saved yet.
		/// </summary>
		public bool LoadState()
		{
			TreeState state = OptionManager.Options.TreeStates.FirstOrDefault(s => s.Key == this.Key);
			if (state == null)
			{
				return false;
			}
			HashSet<string> expanded = new HashSet<string>(state.Expanded ?? new string[0]);
			this.tree.CollapseAll();
			this.tree.Model?.Foreach((model, path, iter) =>
			{
				if (expanded.Contains(RowKey(model, iter)))
				{
					this.tree.ExpandToPath(path);
				}
				return false;
			});
			return true;
		}

		private static string RowKey(ITreeModel model, TreeIter iter)
		{
			switch (model.GetValue(iter, ConnectionTreeView.CONN_TREE_COLUMN_TAG))
			{
				case StringTag tag:
					return "g:" + tag.Value;
				case IntTag _:
					return "root";
				case Connection connection:
					return "c:" + connection.ID;
				default:
					return string.Empty;
			}
		}
	}
}
