using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Controls
{
	/// <summary>
	/// Remembers which folders of a tree are expanded, by folder path, so a reload or a cleared
	/// filter shows them expanded again.
	/// </summary>
	public class ConnectionTreeStateHelper
	{
		private readonly ConnectionTreeView tree;
		private HashSet<string> expanded;

		public ConnectionTreeStateHelper(ConnectionTreeView tree)
		{
			this.tree = tree;
		}

		public void SaveState()
		{
			HashSet<string> paths = new HashSet<string>();
			this.tree.Model?.Foreach((model, path, iter) =>
			{
				if (this.tree.GetRowExpanded(path))
				{
					paths.Add(Key(model, iter));
				}
				return false;
			});
			this.expanded = paths;
		}

		/// <summary>
		/// Answers false when no state was saved yet.
		/// </summary>
		public bool LoadState()
		{
			if (this.expanded == null)
			{
				return false;
			}
			this.tree.CollapseAll();
			this.tree.Model?.Foreach((model, path, iter) =>
			{
				if (this.expanded.Contains(Key(model, iter)))
				{
					this.tree.ExpandToPath(path);
				}
				return false;
			});
			return true;
		}

		private static string Key(ITreeModel model, TreeIter iter)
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
