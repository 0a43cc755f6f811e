using System;
using Client.Enums;
using Gdk;
using Gtk;

namespace Client.Views.Controls.Sessions
{
	public enum RendererType
	{
		Cairo
	}

	/// <summary>
	/// Draws a remote screen held in a frame buffer.
	/// </summary>
	public interface IRenderer
	{
		/// <summary>
		/// The frame buffer: 32 bits a pixel, B,G,R,X bytes, a row width*4 bytes long.
		/// </summary>
		void Initialize(IntPtr buffer, int width, int height);

		/// <summary>
		/// That part of the frame buffer changed; call on the main thread.
		/// </summary>
		void RegionUpdated(Gdk.Rectangle region);

		/// <summary>
		/// The screen at most width by height, its proportions kept; null before Initialize.
		/// </summary>
		Pixbuf GetThumbnail(int width, int height);

		void Draw(Cairo.Context context);

		int Width { get; }

		int Height { get; }
	}

	/// <summary>
	/// The area a remote screen is shown in: it draws its renderer's frame buffer, fitted,
	/// stretched or at its real size as the display style says, and can hold a native child
	/// that draws itself (the RDP client's window).
	/// </summary>
	public class SessionView : Box
	{
		private int remoteWidth = -1;
		private int remoteHeight = -1;

		public SessionView(RendererType rendererType, DisplayStyle displayStyle) : base(Orientation.Vertical, 0)
		{
			this.DisplayStyle = displayStyle;
			this.Renderer = new CairoRenderer(this);
			this.Hexpand = true;
			this.Vexpand = true;
		}

		public DisplayStyle DisplayStyle { get; private set; }

		public IRenderer Renderer { get; }

		public void SwitchDisplayStyle(DisplayStyle displayStyle)
		{
			this.DisplayStyle = displayStyle;
			this.ApplySize();
			this.QueueDraw();
		}

		/// <summary>
		/// The size of the remote screen (-1, -1 for none); at the real size the view asks for it.
		/// </summary>
		public void SetSize(int width, int height)
		{
			this.remoteWidth = width;
			this.remoteHeight = height;
			this.ApplySize();
		}

		/// <summary>
		/// A point of the view as a point of the remote screen.
		/// </summary>
		public (int x, int y) ScaleInput(int x, int y)
		{
			this.GetTransform(out double scaleX, out double scaleY, out double offsetX, out double offsetY);
			return ((int)((x - offsetX) / scaleX), (int)((y - offsetY) / scaleY));
		}

		/// <summary>
		/// Redraws the part of the view that shows that part of the remote screen.
		/// </summary>
		internal void QueueRemoteArea(Gdk.Rectangle region)
		{
			this.GetTransform(out double scaleX, out double scaleY, out double offsetX, out double offsetY);
			this.QueueDrawArea((int)Math.Floor(region.X * scaleX + offsetX), (int)Math.Floor(region.Y * scaleY + offsetY), (int)Math.Ceiling(region.Width * scaleX) + 2, (int)Math.Ceiling(region.Height * scaleY) + 2);
		}

		protected override bool OnDrawn(Cairo.Context cr)
		{
			if (this.Renderer.Width > 0 && this.Renderer.Height > 0)
			{
				this.GetTransform(out double scaleX, out double scaleY, out double offsetX, out double offsetY);
				cr.Save();
				cr.Translate(offsetX, offsetY);
				cr.Scale(scaleX, scaleY);
				this.Renderer.Draw(cr);
				cr.Restore();
			}
			return base.OnDrawn(cr);
		}

		private void ApplySize()
		{
			bool real = this.DisplayStyle == DisplayStyle.Real && this.remoteWidth > 0 && this.remoteHeight > 0;
			this.SetSizeRequest(real ? this.remoteWidth : -1, real ? this.remoteHeight : -1);
		}

		/// <summary>
		/// Real: 1:1 at the top left; Scale: stretched to the view; Fit: as large as the view
		/// allows with its proportions kept, centred.
		/// </summary>
		private void GetTransform(out double scaleX, out double scaleY, out double offsetX, out double offsetY)
		{
			scaleX = scaleY = 1;
			offsetX = offsetY = 0;
			int width = this.Renderer.Width, height = this.Renderer.Height;
			int viewWidth = this.AllocatedWidth, viewHeight = this.AllocatedHeight;
			if (width <= 0 || height <= 0 || viewWidth <= 0 || viewHeight <= 0 || this.DisplayStyle == DisplayStyle.Real)
			{
				return;
			}
			scaleX = (double)viewWidth / width;
			scaleY = (double)viewHeight / height;
			if (this.DisplayStyle == DisplayStyle.Fit)
			{
				scaleX = scaleY = Math.Min(scaleX, scaleY);
				offsetX = (viewWidth - width * scaleX) / 2;
				offsetY = (viewHeight - height * scaleY) / 2;
			}
		}
	}

	/// <summary>
	/// Draws the frame buffer through a Cairo image surface over the buffer's memory.
	/// </summary>
	public class CairoRenderer : IRenderer
	{
		private readonly SessionView view;
		private Cairo.ImageSurface surface;

		public CairoRenderer(SessionView view)
		{
			this.view = view;
		}

		public int Width => this.surface?.Width ?? 0;

		public int Height => this.surface?.Height ?? 0;

		public void Initialize(IntPtr buffer, int width, int height)
		{
			this.surface?.Dispose();
			this.surface = buffer == IntPtr.Zero || width <= 0 || height <= 0 ? null : new Cairo.ImageSurface(buffer, Cairo.Format.Rgb24, width, height, width * 4);
			this.view.QueueDraw();
		}

		public void RegionUpdated(Gdk.Rectangle region)
		{
			if (this.surface == null)
			{
				return;
			}
			this.surface.MarkDirty(new Cairo.Rectangle(region.X, region.Y, region.Width, region.Height));
			this.view.QueueRemoteArea(region);
		}

		public void Draw(Cairo.Context context)
		{
			if (this.surface == null)
			{
				return;
			}
			context.SetSourceSurface(this.surface, 0, 0);
			context.Paint();
		}

		public Pixbuf GetThumbnail(int width, int height)
		{
			if (this.surface == null)
			{
				return null;
			}
			double scale = Math.Min((double)width / this.surface.Width, (double)height / this.surface.Height);
			int thumbWidth = Math.Max(1, (int)(this.surface.Width * scale)), thumbHeight = Math.Max(1, (int)(this.surface.Height * scale));
			using (Cairo.ImageSurface thumbnail = new Cairo.ImageSurface(Cairo.Format.Rgb24, thumbWidth, thumbHeight))
			{
				using (Cairo.Context context = new Cairo.Context(thumbnail))
				{
					context.Scale(scale, scale);
					this.Draw(context);
				}
				return new Pixbuf(thumbnail, 0, 0, thumbWidth, thumbHeight);
			}
		}
	}
}
