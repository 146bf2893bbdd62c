// Stand-in for SkiaSharp.Views.Maui's SKCanvasView: paints into an offscreen surface of the view's size and keeps the last picture.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui
{
	public class SKPaintSurfaceEventArgs : EventArgs
	{
		public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
		{
			Surface = surface;
			Info = info;
		}

		public SKSurface Surface { get; }

		public SKImageInfo Info { get; }
	}
}

namespace SkiaSharp.Views.Maui.Controls
{
	public class SKCanvasView : View
	{
		readonly object gate = new();
		SKImage picture;

		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		/// <summary>
		/// Paints before returning unless dispatch is needed; SkiaSharp's view only requests a
		/// redraw.
		/// </summary>
		public void InvalidateSurface()
		{
			if (Dispatcher?.IsDispatchRequired == true)
			{
				Dispatcher.Dispatch(Paint);
			}
			else
			{
				Paint();
			}
		}

		void Paint()
		{
			var info = new SKImageInfo((int)(WidthRequest > 0 ? WidthRequest : Width), (int)(HeightRequest > 0 ? HeightRequest : Height));
			if (info.Width <= 0 || info.Height <= 0)
			{
				return;
			}
			using var surface = SKSurface.Create(info);
			PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
			lock (gate)
			{
				picture?.Dispose();
				picture = surface.Snapshot();
			}
		}

		public bool SaveAsPng(string path)
		{
			lock (gate)
			{
				if (picture == null)
				{
					return false;
				}
				using var data = picture.Encode(SKEncodedImageFormat.Png, 100);
				using var file = File.Create(path);
				data.SaveTo(file);
				return true;
			}
		}
	}
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		/// <summary>
		/// Returns the builder unchanged; SkiaSharp's UseSkiaSharp registers the view handlers.
		/// </summary>
		public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
	}
}
