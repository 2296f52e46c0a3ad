// Stand-in for Microsoft.Xaml.Behaviors.Wpf, which is not served: an attached trigger collection whose
// EventTrigger runs its InvokeCommandActions when the named event of the element is raised. The
// collections are Freezables held in dependency properties, so the actions' Command bindings resolve
// against the element's DataContext.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
	public static class Interaction
	{
		static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
			"ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

		public static TriggerCollection GetTriggers(DependencyObject element)
		{
			if (!(element.GetValue(TriggersProperty) is TriggerCollection triggers))
			{
				triggers = new TriggerCollection(element);
				element.SetValue(TriggersProperty, triggers);
			}
			return triggers;
		}
	}

	public sealed class TriggerCollection : FreezableCollection<EventTrigger>
	{
		readonly DependencyObject _element;

		internal TriggerCollection(DependencyObject element)
		{
			_element = element;
			((INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
			{
				foreach (EventTrigger trigger in e.NewItems ?? new EventTrigger[0])
				{
					trigger.Attach(_element);
				}
			};
		}

		protected override Freezable CreateInstanceCore() => new TriggerCollection(_element);
	}

	[ContentProperty(nameof(Actions))]
	public sealed class EventTrigger : Freezable
	{
		static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
			"ShadowActions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger));

		DependencyObject _element;
		string _eventName;

		public EventTrigger()
		{
			SetValue(ActionsProperty, new FreezableCollection<InvokeCommandAction>());
		}

		public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty);

		/// <summary>
		/// The event is hooked once both the element and the name are known, in either order.
		/// </summary>
		public string EventName
		{
			get => _eventName;
			// With no EventName set, this trigger hooks nothing, whereas the library's
			// EventTrigger listens to Loaded by default.
			set { _eventName = value; HookEvent(); }
		}

		internal void Attach(DependencyObject element)
		{
			_element = element;
			HookEvent();
		}

		void HookEvent()
		{
			var eventInfo = _element == null || _eventName == null ? null : _element.GetType().GetEvent(_eventName);
			if (eventInfo == null)
			{
				return;
			}
			var handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
			eventInfo.AddEventHandler(_element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
		}

		void OnEvent(object sender, EventArgs e)
		{
			foreach (var action in Actions)
			{
				action.Invoke();
			}
		}

		protected override Freezable CreateInstanceCore() => new EventTrigger();
	}

	public sealed class InvokeCommandAction : Freezable
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		/// <summary>
		/// This stub always executes with a null parameter and has no CommandParameter, unlike the
		/// library's InvokeCommandAction, which can pass its CommandParameter or the event's
		/// arguments.
		/// </summary>
		internal void Invoke()
		{
			if (Command != null && Command.CanExecute(null))
			{
				Command.Execute(null);
			}
		}

		protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
	}
}
