using System;
using System.Linq;
using Client;
using Client.Windows;
using Gtk;
using Tests.Core;

namespace Tests.Client
{
    /// <summary>
    /// Starts the client over fresh folders, as a user would, and answers its modal dialogs.
    /// </summary>
    public sealed class ClientSession : IDisposable
    {
        public ClientSession()
        {
            this.Folder = CoreServices.Register();
            this.Window = Program.Start();
        }

        public string Folder { get; }

        public MainWindow Window { get; }

        /// <summary>
        /// Runs the action on the next modal dialog of type T once it is shown.
        /// </summary>
        public static void When<T>(Action<T> action) where T : Gtk.Window
        {
            GLib.Timeout.Add(20, () =>
            {
                T dialog = Gtk.Window.ListToplevels().OfType<T>().FirstOrDefault(w => w.GetType() == typeof(T) && w.Visible && w.Modal);
                if (dialog == null)
                {
                    return true;
                }
                action(dialog);
                return false;
            });
        }

        /// <summary>
        /// Answers the next message box with the button of that response.
        /// </summary>
        public static void Answer(ResponseType response) => When<MessageDialog>(dialog => dialog.Respond(response));

        /// <summary>
        /// Answers the next dialogs that the program shows, in order.
        /// </summary>
        public static void Answer(params Action<Dialog>[] answers)
        {
            int next = 0;
            Dialog answered = null;
            GLib.Timeout.Add(50, () =>
            {
                Dialog dialog = Gtk.Window.ListToplevels().OfType<Dialog>().FirstOrDefault(d => d.Visible && d != answered);
                if (dialog != null)
                {
                    answered = dialog;
                    answers[next++](dialog);
                }
                return next < answers.Length;
            });
        }

        /// <summary>
        /// The widgets of type T below the widget, in order.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> Find<T>(Widget widget) where T : Widget
        {
            if (widget is T found)
            {
                yield return found;
            }
            if (widget is Container container)
            {
                foreach (Widget child in container.Children)
                {
                    foreach (T descendant in Find<T>(child))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// Clicks the button with that label below the widget.
        /// </summary>
        public static void Click(Widget widget, string label) => Find<Button>(widget).First(b => b.Label == label).Click();

        /// <summary>
        /// The field on the row of that label in a settings page.
        /// </summary>
        public static Entry Field(Widget widget, string label)
        {
            Label caption = Find<Label>(widget).First(l => l.Text == label);
            Grid grid = (Grid)caption.Parent;
            int row = (int)grid.ChildGetProperty(caption, "top-attach").Val;
            return (Entry)grid.GetChildAt(1, row);
        }

        /// <summary>
        /// Runs the main loop until the condition holds or the seconds pass.
        /// </summary>
        public static bool Pump(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration(false);
                }
                if (condition())
                {
                    return true;
                }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Closes the main window of the last start, which a test may have made by starting again.
        /// </summary>
        public void Dispose()
        {
            ((Gtk.Window)Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain ?? this.Window).Destroy();
            Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain = null;
        }
    }
}
