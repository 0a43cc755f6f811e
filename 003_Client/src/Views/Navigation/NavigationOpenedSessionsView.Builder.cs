/*
 * Second half of the opened sessions navigation view, building it from the GTK Builder object
 * named MainView.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Gtk;

namespace Client.Views.Navigation
{
    public partial class NavigationOpenedSessionsView
    {
        /// <summary>
        /// Fills the source list and sets up the refresh timer, which AutoRefresh starts.
        /// </summary>
        private NavigationOpenedSessionsView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect binds the builder's widgets and signals to this instance, so
            // cbConnectionSource and the other fields exist before they are used below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            ListStore sources = (ListStore)this.cbConnectionSource.Model;
            // Each localized OpenedConnectionSource is appended as its text plus its value, and
            // the first is selected.
            EnumHelper.EachLocalizedValue<OpenedConnectionSource>((value, text) => sources.AppendValues(text, value), null);
            this.cbConnectionSource.Active = 0;

            // Repeats after each Elapsed, which System.Timers.Timer raises on a thread-pool
            // thread. No interval is set here.
            this.tmRefresh = new System.Timers.Timer { AutoReset = true };
            this.tmRefresh.Elapsed += this.tmRefresh_Tick;
        }
    }
}
