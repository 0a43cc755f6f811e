/*
 * Shows a grid of thumbnails, one per open embedded session, kept in step with ThumbnailManager.
 * Opened and closed notifications add or remove single tiles, and a 3 s timer fetches all
 * thumbnails to refresh the images. Sessions that report a live thumbnail have their widget
 * detached and moved into their tile instead of getting an image. Destroy undoes the subscriptions
 * and the capture flag that the constructor set.
 */
using System;
using System.Linq;
using System.Timers;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using Timer = System.Timers.Timer;

namespace Client.Views.Embedded
{
    public class EmbeddedThumbnailOverview : FlowBox
    {
        #region Fileds

        private const int DefaultHeight = 200;
        private const int DefaultWidth = 300;
        /// <summary>
        /// Filled by builder.Autoconnect from the layout; all tiles are added to this box.
        /// </summary>
        [Builder.Object] private readonly FlowBox flowContainer;
        private readonly Timer timerRefresh;
        /// <summary>
        /// Set in Destroy so that a timer tick already queued to the main thread does nothing
        /// afterwards.
        /// </summary>
        private bool destroyed;

        /// <summary>
        /// Size passed to every thumbnail request and to each tile's size request.
        /// </summary>
        private int height = 200;
        private int width = 300;

        #endregion

        #region Constructors

        public EmbeddedThumbnailOverview() : this(BuilderHelper.CreateBuilder("Views.Embedded.EmbeddedThumbnailOverview"))
        {
        }

        private EmbeddedThumbnailOverview(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Must run before anything touches flowContainer.
            builder.Autoconnect(this);

            ThumbnailManager.OnOpened += this.OpenedHandler;
            ThumbnailManager.OnClosed += this.ClosedHandler;
            // Turned back off in Destroy.
            ThumbnailManager.CaptureThumbnails = true;

            this.timerRefresh = new Timer(3000);
            // The timer ticks on a pool thread; the widgets are refreshed on the main thread.
            this.timerRefresh.Elapsed += (sender, args) => ThreadManager.Invoke(() =>
            {
                if (!this.destroyed)
                {
                    RefreshThumbnails();
                }
            });
            this.timerRefresh.Start();

            this.RefreshThumbnails();
        }

        #endregion

        public override void Destroy()
        {
            this.destroyed = true;
            this.timerRefresh.Dispose();
            // Tiles holding a session's widget stop their live preview before the overview goes
            // away.
            foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>())
            {
                if (view.HasDetachedControl)
                {
                    view.CancelLivePreview();
                }
            }

            ThumbnailManager.CaptureThumbnails = false;
            ThumbnailManager.OnOpened -= this.OpenedHandler;
            ThumbnailManager.OnClosed -= this.ClosedHandler;
            base.Destroy();
        }

        public void RefreshThumbnails()
        {
            // Stopped during the work so a slow refresh cannot overlap the next tick; the finally
            // block restarts it even after an error.
            this.timerRefresh.Stop();
            try
            {
                var array = ThumbnailManager.GetThumbnails(this.width, this.height);

                for (int i = 0; i < array.Length; i++)
                {
                    var info = array[i];

                    if (info == null)
                    {
                        continue;
                    }

                    // A live entry carries the session itself rather than an image. Only when a
                    // detach was requested is its widget taken from the session and placed in the
                    // first matching tile; otherwise the entry is skipped.
                    if (info.IsLive)
                    {
                        Widget control = null;

                        //If need to detach, detach before update control
                        if (info.Controller.IsDetachRequested)
                        {
                            control = info.Controller.Detach();
                        }

                        foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == info.Controller))
                        {
                            if (control == null)
                            {
                                break;
                            }

                            control.SizeAllocate(new Gdk.Rectangle(0, 0, view.Allocation.Width, view.Allocation.Height));
                            view.Attach(control);
                            break;
                        }

                        continue;
                    }
                    
                    this.AddOrUpdateThumbnailInView(info);
                }
            }
            finally
            {
                this.timerRefresh.Start();
            }
        }

        private void AddOrUpdateThumbnailInView(ThumbnailInfo info)
        {
            if (info == null)
            {
                return;
            }

            // Only the first tile for a controller is updated; when none exists, a new tile goes
            // to the front of the box.
            foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == info.Controller))
            {
                view.UpdateImage(info.Image);
                view.SetSizeRequest(this.width, this.height);
                return;
            }

            ThumbnailView control = new ThumbnailView(info);
            control.UpdateImage(info.Image);
            control.SetSizeRequest(this.width, this.height);
            this.flowContainer.Insert(control, 0);
        }

        private void ClosedHandler(IEmbeddedView controller)
        {
            // Removes the first tile that belongs to the closed session.
            foreach (var view in this.flowContainer.Children.OfType<ThumbnailView>().Where(view => view.Controller == controller))
            {
                this.flowContainer.Remove(view);
                return;
            }
        }

        private void OpenedHandler(IEmbeddedView view)
        {
            // A new session gets its tile right away instead of waiting for the next tick.
            ThumbnailInfo info = view.GetThumbnail(this.width, this.height);
            this.AddOrUpdateThumbnailInView(info);
        }
    }
}
