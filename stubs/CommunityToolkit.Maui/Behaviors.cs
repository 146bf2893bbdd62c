// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior and IconTintColorBehavior.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors
{
	public class EventToCommandBehavior : Behavior<VisualElement>
	{
		public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

		EventInfo eventInfo;
		Delegate handler;

		public string EventName
		{
			get => (string)GetValue(EventNameProperty);
			set => SetValue(EventNameProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		protected override void OnAttachedTo(VisualElement bindable)
		{
			base.OnAttachedTo(bindable);
			BindingContext = bindable.BindingContext;
			bindable.BindingContextChanged += OnElementBindingContextChanged;
			eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"No event {EventName} on {bindable.GetType().Name}");
			handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
			eventInfo.AddEventHandler(bindable, handler);
		}

		protected override void OnDetachingFrom(VisualElement bindable)
		{
			eventInfo?.RemoveEventHandler(bindable, handler);
			bindable.BindingContextChanged -= OnElementBindingContextChanged;
			base.OnDetachingFrom(bindable);
		}

		void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

		void OnEvent(object sender, EventArgs e)
		{
			var parameter = CommandParameter ?? e;
			if (Command?.CanExecute(parameter) == true)
			{
				Command.Execute(parameter);
			}
		}
	}

	/// <summary>
	/// Holds TintColor only; nothing is tinted here, while the toolkit's behavior recolors the icon
	/// it is attached to.
	/// </summary>
	public class IconTintColorBehavior : Behavior<View>
	{
		public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));

		public Color TintColor
		{
			get => (Color)GetValue(TintColorProperty);
			set => SetValue(TintColorProperty, value);
		}
	}
}
