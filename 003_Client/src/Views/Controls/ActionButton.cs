using System;
using System.Collections;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
	/// <summary>
	/// A command widget of a menu or dashboard whose visibility and sensitivity follow an
	/// ActionState. It wraps a widget that a builder made, usually already wrapped to connect its
	/// signals.
	/// </summary>
	public class ActionButton : Widget
	{
		public ActionButton(IntPtr raw) : base(Adopt(raw))
		{
		}

		public ActionState ActionState { get; set; }

		public void SetControlState(Connection connection)
		{
			if (this.ActionState?.IsVisible != null)
			{
				this.Visible = this.ActionState.IsVisible(connection);
			}
			if (this.ActionState?.IsSensitive != null)
			{
				this.Sensitive = this.ActionState.IsSensitive(connection);
			}
		}

		/// <summary>
		/// A wrapper made before (to connect the widget's signals) keeps working on the widget but
		/// gives up its toggle reference and its place as the widget's wrapper: two wrappers of one
		/// widget would each hold a toggle reference, which GLib refuses when the widget is
		/// released.
		/// </summary>
		private static IntPtr Adopt(IntPtr raw)
		{
			GLib.Object existing = GLib.Object.TryGetObject(raw);
			if (existing == null)
			{
				return raw;
			}
			Type type = typeof(GLib.Object);
			IDictionary objects = (IDictionary)type.GetField("Objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			IDisposable toggleRef = (IDisposable)type.GetProperty("ToggleRef", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(existing);
			lock (objects)
			{
				objects.Remove(raw);
			}
			GC.SuppressFinalize(existing);
			toggleRef?.Dispose();
			return raw;
		}
	}
}
