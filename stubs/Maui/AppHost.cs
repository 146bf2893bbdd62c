// Stands in for the phone's screen and its user: starts the app as Android would, runs its UI
// thread, shows the current page as text, taps, types, goes back, and answers alerts.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Stubs.Host
{
	public sealed record Alert(string Title, string Message, string[] Buttons)
	{
		internal readonly TaskCompletionSource<string> Result = new(TaskCreationOptions.RunContinuationsAsynchronously);

		public override string ToString() =>
			$"[alert] {(string.IsNullOrEmpty(Title) ? "" : Title + ": ")}{Message} [{string.Join("] [", Buttons)}]";
	}

	public static class AppHost
	{
		public static UiThread Ui { get; private set; }
		public static MauiAppCompatActivity Activity { get; private set; }

		// Each line the phone shows besides the page: alerts, dialogs, started activities,
		// opened links, vibrations, errors.
		public static event Action<string> Said;
		public static readonly List<string> Opened = new();
		// Answers for the next alerts, in order; else OnAlert may answer; else they wait for Answer.
		public static readonly ConcurrentQueue<string> Answers = new();
		public static Func<Alert, string> OnAlert;
		static readonly List<Alert> open = new();

		public static void Say(string line) => Said?.Invoke(line);

		// Android's part: creates the application and calls OnCreate, then the main activity.
		public static void Start(Func<MauiApplication> application, Func<MauiAppCompatActivity> activity)
		{
			Ui = new UiThread();
			Android.App.AlertDialog.Showing += d => Ask(null, d.Message, d.Buttons.Select(b => b.Text).ToArray())
				.ContinueWith(t => Ui.Post(() => d.Click(t.Result)));
			Android.Content.Context.ActivityStarted += i => Say("[activity] " + i);
			Ui.Run(() =>
			{
				application().OnCreate();
				Activity = activity();
				Activity.PerformCreate(null);
			});
			Settle();
		}

		public static T Run<T>(Func<T> work) => Ui.Run(work);
		public static void Run(Action work) => Ui.Run(work);
		// Runs async work started on the UI thread and waits for it.
		public static void Run(Func<Task> work) => Ui.Run(work).GetAwaiter().GetResult();

		// Waits until the UI thread has had nothing to do for quietMs; a page that polls keeps it
		// busy, so it gives up after three seconds.
		public static void Settle(int quietMs = 100)
		{
			if (Ui.IsCurrent)
				return;
			for (int quiet = 0, waited = 0; quiet < quietMs && waited < 3000; quiet += 10, waited += 10)
			{
				Thread.Sleep(10);
				if (Ui.Pending > 0)
					quiet = 0;
			}
		}

		public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
		{
			for (var end = DateTime.Now.AddMilliseconds(timeoutMs); !Run(condition); Thread.Sleep(20))
				if (DateTime.Now > end)
					return false;
			return true;
		}

		internal static Task<string> Ask(string title, string message, params string[] buttons)
		{
			var alert = new Alert(title, message, buttons.Where(b => b != null).ToArray());
			lock (open)
				open.Add(alert);
			Say(alert.ToString());
			if (Answers.TryDequeue(out var answer) || (answer = OnAlert?.Invoke(alert)) != null)
				Answer(answer);
			return alert.Result.Task;
		}

		public static Alert OpenAlert
		{
			get
			{
				lock (open)
					return open.LastOrDefault();
			}
		}

		// Presses a button of the last alert shown; a text that is no button dismisses it.
		public static void Answer(string button)
		{
			var alert = OpenAlert ?? throw new InvalidOperationException("No alert is open");
			lock (open)
				open.Remove(alert);
			alert.Result.SetResult(alert.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase)));
		}

		static Window Window => MauiApplication.Current.Window;

		// The page on top: the last modal page, else the shell's or navigation page's current one.
		public static Page CurrentPage => Run(() =>
		{
			var page = Window.Page.Navigation.ModalStack.LastOrDefault() ?? Window.Page;
			return page is Shell s ? s.CurrentPage : page is NavigationPage n ? n.CurrentPage : page;
		});

		public static void Back() => Act(() => Activity.OnBackPressed());

		public static void Sleep() => Act(() =>
		{
			IWindow w = Window;
			w.Deactivated();
			w.Stopped();
		});

		public static void Resume() => Act(() =>
		{
			IWindow w = Window;
			w.Resumed();
			w.Activated();
		});

		static void Act(Action action)
		{
			Run(action);
			Settle();
		}

		static InputView focused;

		// Taps the first shown element whose x:Name, AutomationId or text is the given one (else
		// whose text holds it), or a list row showing it; a RefreshView named is pulled. False when
		// nothing there answers a tap.
		public static bool Tap(string text)
		{
			bool done = Run(() =>
			{
				var found = Candidates(text).ToList();
				if (found.Count == 0)
					throw new ArgumentException("Nothing shown is called " + text);
				Activity.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down));
				if (focused != null)
					((IView)focused).IsFocused = false;
				focused = null;
				return found.Any(TapOne);
			});
			Settle();
			return done;
		}

		// Taps the element or, failing that, the nearest one holding it that answers a tap.
		static bool TapOne(Element e)
		{
			if (e is RefreshView pull)
				return pull.IsRefreshing = true;
			for (; e != null && e is not Page; e = e.Parent)
			{
				if (e is VisualElement { IsEnabled: false })
					return false;
				if (e is IButton b)
				{
					b.Pressed();
					b.Released();
					b.Clicked();
					return true;
				}
				if (e is CheckBox c)
				{
					c.IsChecked = !c.IsChecked;
					return true;
				}
				if (e is Switch sw)
				{
					sw.IsToggled = !sw.IsToggled;
					return true;
				}
				if (e is RadioButton r)
				{
					r.IsChecked = true;
					return true;
				}
				var taps = ((e as View)?.GestureRecognizers ?? (e as GestureElement)?.GestureRecognizers)?.OfType<TapGestureRecognizer>().ToList();
				if (taps?.Count > 0)
				{
					foreach (var t in taps)
						sendTapped.Invoke(t, new object[] { e as View ?? e.Parent as View, null });
					return true;
				}
				if (e.Parent is SelectableItemsView list && list.SelectionMode != SelectionMode.None)
				{
					list.SelectedItem = e.BindingContext;
					return true;
				}
			}
			return false;
		}

		static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

		// Types into an entry or editor found by x:Name, AutomationId or placeholder; a text
		// ending in a new line also presses the keyboard's return key.
		public static void Type(string name, string text) => Act(() =>
		{
			var input = Find(name) as InputView ?? throw new ArgumentException("No entry " + name);
			((input.Handler?.PlatformView) as Android.Views.View)?.RequestFocus();
			((IView)input).IsFocused = true;
			focused = input;
			input.Text = text.TrimEnd('\n');
			if (text.EndsWith('\n') && input is IEntry entry)
				entry.Completed();
		});

		public static Element Find(string key) =>
			Candidates(key).FirstOrDefault() ?? throw new ArgumentException("Nothing shown is called " + key);

		// The shown elements named or showing the key, then those whose text holds it.
		static IEnumerable<Element> Candidates(string key)
		{
			var shown = Tree(CurrentPage).ToList();
			return shown.Where(e => Names(e).Contains(key) || string.Equals(Text(e), key, StringComparison.OrdinalIgnoreCase))
				.Concat(shown.Where(e => Text(e)?.Contains(key, StringComparison.OrdinalIgnoreCase) == true));
		}

		// The elements shown on the current page, list rows included.
		public static List<Element> Shown => Run(() => Tree(CurrentPage).ToList());

		// Its x:Name (a field of the page or view that holds it), AutomationId and StyleId.
		static IEnumerable<string> Names(Element e)
		{
			for (var owner = e.Parent; owner != null; owner = owner.Parent)
				foreach (var f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (ReferenceEquals(f.GetValue(owner), e))
						yield return f.Name;
			yield return e.AutomationId;
			yield return e.StyleId;
		}

		// The shown elements in order, with the rows of lists made from their item templates.
		static IEnumerable<Element> Tree(Element e)
		{
			if (e is VisualElement { IsVisible: false })
				yield break;
			yield return e;
			var children = e is ItemsView list ? Rows(list) : ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();
			if (e is Label { FormattedText: { } spans })
				children = children.Concat(spans.Spans);
			foreach (var child in children.ToList())
				foreach (var d in Tree(child))
					yield return d;
		}

		static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rows = new();

		static IEnumerable<View> Rows(ItemsView list)
		{
			var made = rows.GetOrCreateValue(list);
			foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
			{
				if (!made.TryGetValue(item, out var row))
				{
					var template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, list) : list.ItemTemplate;
					made[item] = row = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
					row.BindingContext = item;
					list.AddLogicalChild(row);
				}
				yield return row;
			}
		}

		static string Text(Element e) => e switch
		{
			Label l => l.FormattedText?.ToString() ?? l.Text,
			Span s => s.Text,
			Button b => b.Text,
			InputView i => i.Placeholder,
			_ => null
		};

		static bool InRow(Element e) => e != null && (e.Parent is ItemsView || InRow(e.Parent));

		// The current page as text: title, labels, entries, buttons, list rows.
		public static string Dump() => Run(() =>
		{
			var page = CurrentPage;
			var sb = new StringBuilder($"== {page.GetType().Name} \"{page.Title}\"{(Window.Page.Navigation.ModalStack.Count > 0 ? " (modal)" : "")}\n");
			foreach (var e in Tree(page))
			{
				if (e.Parent is ItemsView)
				{
					var texts = Tree(e).Select(x => x is InputView i ? i.Text : x is Span ? null : Text(x)).Where(t => !string.IsNullOrEmpty(t)).ToList();
					sb.Append("    - ").Append(texts.Count > 0 ? string.Join(" | ", texts) : e.BindingContext).Append('\n');
				}
				if (InRow(e))
					continue;
				string name = Names(e).FirstOrDefault(n => !string.IsNullOrEmpty(n));
				string line = e switch
				{
					Label l when !string.IsNullOrEmpty(Text(l)) => Text(l),
					Button b => $"[{b.Text ?? name}]",
					InputView i => $"{name ?? "entry"}: \"{(i is Entry { IsPassword: true } ? new string('*', i.Text?.Length ?? 0) : i.Text)}\" ({i.Placeholder})",
					CheckBox c => $"[{(c.IsChecked ? "x" : " ")}] {name}",
					Switch s => $"[{(s.IsToggled ? "on" : "off")}] {name}",
					RadioButton r => $"({(r.IsChecked ? "x" : " ")}) {r.Content ?? name}",
					ItemsView l => $"list {name}:",
					ActivityIndicator { IsRunning: true } => "(busy)",
					View v when name != null && (v.GestureRecognizers.Count > 0 || v is ImageButton) => $"[{name}]",
					_ => null
				};
				if (line != null)
					sb.Append("  ").Append(line).Append('\n');
			}
			return sb.ToString();
		});
	}
}
