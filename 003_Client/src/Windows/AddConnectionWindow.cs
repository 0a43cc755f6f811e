/*
 * Shows a modal list with one row per entry descriptor of the requested kinds and turns the chosen
 * row into a new, empty Connection. Each row keeps its descriptor object in a hidden third column.
 * SelectedConnection reads that descriptor back when it is asked for, so the result follows
 * whatever row is selected at that moment. Activating a row, for example with a double click,
 * answers Accept just as OK does.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services.Local;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Picks the kind of a new entry among the kinds asked for. SelectedConnection is a new entry
	/// of that kind, with its type fields set so that its descriptor is found.
	/// </summary>
	public class AddConnectionWindow : Dialog
	{
		/// <summary>
		/// Columns: 0 is the descriptor name shown as "Kind", 1 is the ItemTypeEnum name shown as
		/// "Family", and 2 is the descriptor itself, which is never displayed and is read back by
		/// SelectedConnection.
		/// </summary>
		private readonly ListStore store = new ListStore(typeof(string), typeof(string), typeof(object));
		private readonly TreeView list;

		public AddConnectionWindow(ItemTypeEnum[] kinds) : base("New entry", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			foreach (ItemTypeEnum kind in kinds)
			{
				// Rows follow the order of kinds and then of each descriptor source. A kind that
				// appears twice in kinds is listed twice, and a kind that Descriptors does not
				// handle adds no rows.
				foreach (IConnectionTypeDescriptor descriptor in Descriptors(kind))
				{
					this.store.AppendValues(descriptor.Name, kind.ToString(), descriptor);
				}
			}
			this.list = new TreeView(this.store) { HeadersVisible = true };
			this.list.AppendColumn("Kind", new CellRendererText(), "text", 0);
			this.list.AppendColumn("Family", new CellRendererText(), "text", 1);
			this.list.RowActivated += (sender, args) => this.Respond(ResponseType.Accept);
			ScrolledWindow scroll = new ScrolledWindow { HeightRequest = 300, WidthRequest = 400 };
			scroll.Add(this.list);
			this.ContentArea.PackStart(scroll, true, true, 0);
			this.AddButton("Cancel", ResponseType.Cancel);
			this.AddButton("OK", ResponseType.Accept);
			// The first row is preselected, so OK pressed without a click still gives a
			// connection. With no rows nothing is selected, and SelectedConnection returns null.
			if (this.store.GetIterFirst(out TreeIter first))
			{
				this.list.Selection.SelectIter(first);
			}
			this.ShowAll();
		}

		/// <summary>
		/// Every kind of entry; a sub-entry is a session or a data entry.
		/// </summary>
		public AddConnectionWindow(bool asSubConnection) : this(asSubConnection
			? new[] { ItemTypeEnum.Connection, ItemTypeEnum.DataEntry }
			: new[] { ItemTypeEnum.Connection, ItemTypeEnum.Group, ItemTypeEnum.Credential, ItemTypeEnum.DataEntry })
		{
		}

		public Connection SelectedConnection
		{
			get
			{
				if (!this.list.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
				{
					return null;
				}
				IConnectionTypeDescriptor descriptor = (IConnectionTypeDescriptor)model.GetValue(iter, 2);
				Connection connection = new Connection { ConnectionType = descriptor.ConnectionType, ConnectionSubType = descriptor.ConnectionSubType };
				// Only these three descriptor kinds carry a second type value that must be copied.
				// Session descriptors need only the ConnectionType and ConnectionSubType set
				// above.
				switch (descriptor)
				{
					case GroupConnectionTypeDescriptor group:
						connection.GroupDetails.GroupType = group.GroupType;
						break;
					case CredentialResolverConnectionTypeDescriptor credential:
						connection.Credentials.CredentialType = credential.CredentialType;
						break;
					case DataEntryConnectionTypeDescriptor dataEntry:
						connection.DataEntry.ConnectionType = dataEntry.DataEntryType;
						break;
				}
				return connection;
			}
		}

		/// <summary>
		/// Maps each kind to the collection that lists its descriptors. Any other enum value gives
		/// an empty sequence, not an error.
		/// </summary>
		private static IEnumerable<IConnectionTypeDescriptor> Descriptors(ItemTypeEnum kind)
		{
			switch (kind)
			{
				case ItemTypeEnum.Connection:
					return ConnectionTypeService.Sessions;
				case ItemTypeEnum.Group:
					return GroupConnectionTypeManager.Descriptors;
				case ItemTypeEnum.Credential:
					return CredentialTypeService.Descriptors;
				case ItemTypeEnum.DataEntry:
					return DataEntryConnectionTypeManager.Descriptors;
				default:
					return Enumerable.Empty<IConnectionTypeDescriptor>();
			}
		}
	}
}
