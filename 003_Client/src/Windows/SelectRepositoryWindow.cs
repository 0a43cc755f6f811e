/*
 * Lists the vaults' names in a combo box in array order and preselects the current vault by ID. It
 * records the dialog's last response, so that Repository can turn the combo index back into the
 * array element, and only after OK.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Picks a vault; Repository is null unless one was chosen with OK.
	/// </summary>
	public class SelectRepositoryWindow : Dialog
	{
		private readonly ComboBoxText cbRepository = new ComboBoxText();
		private readonly RepositoryEntity[] repositories;
		private ResponseType response = ResponseType.None;

		public SelectRepositoryWindow(RepositoryEntity[] repositories, RepositoryEntity current) : base("Vault", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			// A null array is treated as empty, so the combo box has no items and Repository stays
			// null.
			this.repositories = repositories ?? new RepositoryEntity[0];
			foreach (RepositoryEntity repository in this.repositories)
			{
				this.cbRepository.AppendText(repository.Name);
			}
			// FindIndex gives -1 when no vault's ID matches, which leaves no item active.
			this.cbRepository.Active = Array.FindIndex(this.repositories, r => r.ID == current?.ID);
			this.ContentArea.PackStart(this.cbRepository, false, false, 6);
			this.AddButton("Cancel", ResponseType.Cancel);
			this.AddButton("OK", ResponseType.Accept);
			// Kept because Repository is read after the dialog has answered. Items were appended
			// in array order, so the active index is also the array index.
			this.Response += (sender, args) => this.response = args.ResponseId;
			this.ShowAll();
		}

		public RepositoryEntity Repository => this.response == ResponseType.Accept && this.cbRepository.Active >= 0 ? this.repositories[this.cbRepository.Active] : null;
	}
}
