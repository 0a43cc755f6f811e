/*
 * A TextView with snapshot-based undo and redo. Every insertion or deletion pushes the buffer's
 * whole text, cursor offset and scroll value onto the undo stack and empties the redo stack. Undo
 * and Redo move snapshots between the two stacks and write the top undo snapshot back into the
 * buffer. isUndoRedo is set during that rewrite so it records no new snapshot. Ctrl+Z and Ctrl+Y
 * call the two methods.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

using Key = Gdk.Key;
namespace Client.Views.Controls.Editor
{
	public class UndoRedoTextView : TextView
	{
		private readonly Stack<Change> undoPile;
		private readonly Stack<Change> redoPile;
		private bool isUndoRedo;

		public UndoRedoTextView(IntPtr raw) : base(raw)
		{
			undoPile = new Stack<Change>();
			redoPile = new Stack<Change>();

			Buffer.InsertText += OnChanges;
			Buffer.DeleteRange += OnDeletion;
			KeyPressEvent += OnKeyPress;
		}

		public void Undo()
		{
			// The top of the undo stack is the current state, so at least two entries are needed
			// before there is an earlier state to return to.
			if (undoPile.Count <= 1)
				return;

			isUndoRedo = true;
			Vadjustment.Value = 0;

			var change = undoPile.Pop();
			redoPile.Push(change);

			change = undoPile.Peek();

			Buffer.Text = change.Text;
			Buffer.PlaceCursor(Buffer.GetIterAtOffset(change.OffSet));
			Vadjustment.Value = change.ScrollPosition;

			isUndoRedo = false;
		}

		public void Redo()
		{
			// Each entry is a state that an undo left.
			if (redoPile.Count == 0)
				return;

			isUndoRedo = true;
			Vadjustment.Value = 0;

			var change = redoPile.Pop();
			undoPile.Push(change);

			// The state pushed back is the new top of the undo stack, the state to restore.
			change = undoPile.Peek();
			Buffer.Text = change.Text;
			Buffer.PlaceCursor(Buffer.GetIterAtOffset(change.OffSet));
			Vadjustment.Value = change.ScrollPosition;

			isUndoRedo = false;
		}

		private void OnChanges(object sender, EventArgs args)
		{
			if (isUndoRedo)
				return;

			undoPile.Push(new Change(Buffer.Text, Buffer.CursorPosition, Vadjustment.Value));
			// A fresh edit starts a new branch, so the states left by earlier undos can no longer
			// be redone.
			redoPile.Clear();
		}

		private void OnDeletion(object sender, EventArgs args)
		{
			if (isUndoRedo)
				return;

			undoPile.Push(new Change(Buffer.Text, Buffer.CursorPosition, Vadjustment.Value));
			redoPile.Clear();
		}

		private void OnKeyPress(object sender, KeyPressEventArgs args)
		{
			// The Control check reads the default keymap's modifier state, and only the lowercase
			// z and y keys match.
			if (((Keymap.Default.ModifierState & (uint)ModifierType.ControlMask) == (uint)ModifierType.ControlMask))
			{
				if (args.Event.Key == Key.z)
				{
					Undo();
				}
				else if (args.Event.Key == Key.y)
				{
					Redo();
				}
			}
		}

		private class Change
		{
			public Change(string text, int offSet, double scrollPosition)
			{
				Text = text;
				OffSet = offSet;
				ScrollPosition = scrollPosition;
			}

			public string Text { get; }
			public int OffSet { get; }
			public double ScrollPosition { get; }
		}
	}
}
