// Stand-in for ZXing.Net.Maui's camera view: Feed hands it a picture file in place of a camera frame.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using SkiaSharp;
using ZXing.Net.Maui;

namespace ZXing.Net.Maui
{
	public class BarcodeResult
	{
		public string Value { get; init; }

		public ZXing.BarcodeFormat Format { get; init; }
	}

	public class BarcodeDetectionEventArgs : EventArgs
	{
		public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

		public BarcodeResult[] Results { get; }
	}
}

namespace ZXing.Net.Maui.Controls
{
	public class CameraBarcodeReaderView : View
	{
		public static readonly BindableProperty IsDetectingProperty = BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true);
		public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(CameraBarcodeReaderView), false);

		public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

		public bool IsDetecting
		{
			get => (bool)GetValue(IsDetectingProperty);
			set => SetValue(IsDetectingProperty, value);
		}

		/// <summary>
		/// Only stored here; ZXing.Net.Maui's view switches the camera torch with it.
		/// </summary>
		public bool IsTorchOn
		{
			get => (bool)GetValue(IsTorchOnProperty);
			set => SetValue(IsTorchOnProperty, value);
		}

		/// <summary>Decodes the picture; raises BarcodesDetected when detecting. Returns the text found, or null.</summary>
		public string Feed(string imagePath)
		{
			using var decoded = SKBitmap.Decode(imagePath);
			if (decoded == null)
			{
				return null;
			}
			using var bitmap = decoded.Copy(SKColorType.Bgra8888);
			var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
			var result = new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(source);
			if (result == null)
			{
				return null;
			}
			if (IsDetecting)
			{
				BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult { Value = result.Text, Format = result.BarcodeFormat } }));
			}
			return result.Text;
		}
	}

	public static class CameraViewExtensions
	{
		/// <summary>
		/// Returns the builder unchanged; ZXing.Net.Maui's UseBarcodeReader registers the camera
		/// view handlers.
		/// </summary>
		public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
	}
}
