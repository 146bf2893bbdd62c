// Stands in for MAUI's platform handlers: with no screen every element gets this one handler
// (an Entry's platform view is an Android EditText), and alerts and action sheets are answered
// by the host through the keyed services MAUI asks for.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace Stubs.Host
{
	public sealed class Headless : ElementHandler<IElement, object>, IViewHandler
	{
		public Headless() : base(new PropertyMapper<IElement, Headless>(), new CommandMapper<IElement, Headless>()) { }

		protected override object CreatePlatformElement() =>
			VirtualView is IEntry ? new Android.Widget.EditText() : new object();

		// Children get their handlers before the page's own is set, as on the platform.
		public override void SetVirtualView(IElement view)
		{
			if (view is Page page)
				foreach (var e in page.GetVisualTreeDescendants().OfType<Element>().Where(e => e is not Page && e.Handler == null))
					e.ToHandler(MauiContext);
			base.SetVirtualView(view);
		}

		public bool HasContainer { get; set; }
		public object ContainerView => null;
		IView IViewHandler.VirtualView => VirtualView as IView;
		public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
		public void PlatformArrange(Rect frame) { }

		// Maps every element type registered so far, and any other, to this handler.
		internal static void MapAll(IServiceProvider services)
		{
			DependencyService.Register<IFontNamedSizeService, NamedSizes>();
			var handlers = services.GetRequiredService<IMauiHandlersFactory>().GetCollection();
			foreach (var type in handlers.Select(d => d.ServiceType).Where(typeof(IElement).IsAssignableFrom).Append(typeof(IElement)).ToList())
				handlers.AddHandler(type, typeof(Headless));
		}
	}

	// The app's services, plus the host's answers to DisplayAlert and DisplayActionSheet.
	sealed class HostServices(IServiceProvider inner) : IKeyedServiceProvider
	{
		readonly Func<Page, AlertArguments, Task<bool>> alert = async (page, a) =>
			await AppHost.Ask(a.Title, a.Message, a.Accept, a.Cancel) == a.Accept;

		readonly Func<Page, ActionSheetArguments, Task<string>> sheet = (page, a) =>
			AppHost.Ask(a.Title, null, new[] { a.Destruction }.Concat(a.Buttons).Append(a.Cancel).ToArray());

		public object GetService(Type serviceType) => inner.GetService(serviceType);

		public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
		{
			"Microsoft.Maui.Controls.DisplayAlert" => alert,
			"Microsoft.Maui.Controls.DisplayActionSheet" => sheet,
			_ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
		};

		public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
			GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
	}

	// Android's named font sizes, for styles such as FontSize="Medium".
	sealed class NamedSizes : IFontNamedSizeService
	{
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10,
			NamedSize.Medium => 17,
			NamedSize.Large => 22,
			NamedSize.Caption => 12,
			NamedSize.Title => 24,
			NamedSize.Header => 96,
			NamedSize.Body or NamedSize.Subtitle => 16,
			_ => 14
		};
	}
}
