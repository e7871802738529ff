using System;
using System.Reflection;
using Foundation;
using AppKit;

namespace Gotham_Common
{
	/// Weak event handler - allows an event handler to exist without holding a reference onto its calling
	/// object when subscribed to an event.  This allows the memory the handle the reference to be reclaimed
	/// when other references to the object are no longer present.  For this to work:

	/// - The object with the event handler should be the ONLY reference to that object
	/// - The source object contains the event declaration and should be long lived
	/// - The event handler must be either protected or public
	/// - The event handler must not be a static method
	/// 
	/// Usage:
	///   To prevent memory leaks, all event subscriptions MUST unsubscribe from their events correctly.

	/// Add subscription like this:
	///   m_DataSource.EntryEvent += EventHandlerUtils.MakeWeak<EventArgs>(new EventHandler<EventArgs>(OnDataEvent), (handler) => m_DataSource.EntryEvent -= handler).

	/// Remove subscription like this:
	///   m_DataSource.EntryEvent -= EventHandlerUtils.Unregister<EventArgs>(m_DataSource.EntryEvent, OnDataEvent).

	/// 
	/// This code will work for all event handlers subscribed with the m_DataSource.EntryEvent -= ... statement.
	/// If one of the EntryEvent subscriptions is missing a Unregister call then the memory leak behavior will
	/// occur for that particular call object.  Other objects or subscriptions will NOT be impacted.

	#region WeakEventHandler<T>

	/// <summary>
	/// A weak Event Handler.
	/// </summary>
	public class WeakEventHandler<T, E> : IWeakEventHandler<E> where T : class where E : EventArgs
	{
		/// <summary>
		/// An open delegate takes the target as its first argument, so the method can be called
		/// without holding a reference to the subscriber.
		/// </summary>
		private delegate void OpenEventHandler(T This, object sender, E e);

		private WeakReference m_TargetRef;
		private OpenEventHandler m_OpenHandler;
		private EventHandler<E> m_Handler;
		private UnregisterCallback<E> m_Unregister;

		/// <summary>
		/// Gets the target.
		/// </summary>
		/// <value>The target.</value>
		public WeakReference Target
		{
			get {
				return m_TargetRef;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WeakEventHandler{T, E}"/> class.
		/// </summary>
		/// <param name="eventHandler">Event handler.</param>
		/// <param name="unregister">Unregister.</param>
		public WeakEventHandler(EventHandler<E> eventHandler, UnregisterCallback<E> unregister)
		{
			// Only a weak reference to the subscriber is kept, so this subscription alone does not
			// keep it alive.
			m_TargetRef = new WeakReference(eventHandler.Target);
			// A null target binds an open instance method. T must be the method's declaring type,
			// which MakeWeak guarantees.
			m_OpenHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
			// One cached delegate instance, so the same delegate is subscribed, passed to the
			// unregister callback and matched by -=.
			m_Handler = Invoke;
			m_Unregister = unregister;
		}

		/// <summary>
		/// Invoke the specified sender and e.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		public void Invoke(object sender, E e)
		{
			// Once the subscriber is collected, the handler removes itself. The callback is
			// cleared so this runs at most once.
			T target = (T)m_TargetRef.Target;

			if (target != null)
				m_OpenHandler.Invoke(target, sender, e);
			else if (m_Unregister != null) {
				m_Unregister(m_Handler);
				m_Unregister = null;
			}
		}

		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <value>The handler.</value>
		public EventHandler<E> Handler
		{
			get { return m_Handler; }
		}

		/// <summary>
		/// Dereference a specified this instance, returning the Handler.
		/// </summary>
		/// <returns>The ref.</returns>
		/// <param name="weh">Weh.</param>
		public static implicit operator EventHandler<E>(WeakEventHandler<T, E> weh)
		{
			return weh.m_Handler;
		}
	}

	#endregion

	#region EventHandlerUtils

	/// <summary>
	/// Event handler utils.
	/// </summary>
	public static class EventHandlerUtils
	{

		/// <summary>
		/// Makes an event handler weak.
		/// </summary>
		/// <param name="eventHandler">Event handler.</param>
		/// <param name="unregister">Unregister.</param>
		/// <typeparam name="E">The 1st type parameter.</typeparam>
		public static EventHandler<E> MakeWeak<E>(EventHandler<E> eventHandler, UnregisterCallback<E> unregister) where E : EventArgs
		{
			if (eventHandler == null)
				throw new ArgumentNullException("eventHandler");
			// A static method or a null target leaves nothing to hold weakly.
			if (eventHandler.Method.IsStatic || eventHandler.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "eventHandler");
			// T is only known at run time, so the closed generic type is built by reflection.
			var wehType = typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(E));
			var wehConstructor = wehType.GetConstructor(new Type[] { typeof(EventHandler<E>), typeof(UnregisterCallback<E>) });
			IWeakEventHandler<E> weh = (IWeakEventHandler<E>)wehConstructor.Invoke(new object[] { eventHandler, unregister });
			return weh.Handler;
		}

		/// <summary>
		/// Unregister the specified sourceHandler and eventHandler.
		/// </summary>
		/// <param name="sourceHandler">Source handler.</param>
		/// <param name="value">Value.</param>
		/// <typeparam name="E">The 1st type parameter.</typeparam>
		public static EventHandler<E> Unregister<E>(EventHandler<E> sourceHandler, EventHandler<E> value) where E : EventArgs
		{
			if (value == null)
				throw new ArgumentNullException("value");
			if (value.Method.IsStatic || value.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "value");

			// Returns the wrapper delegate that was actually subscribed, so -= removes it. If no
			// wrapper matches, value is returned unchanged, so -= also works for handlers added
			// without MakeWeak.
			if (sourceHandler != null) {
				foreach (EventHandler<E> existingHandler in sourceHandler.GetInvocationList()) {
					// Subscribed weak handlers are bound to Invoke, so their Target is the
					// WeakEventHandler itself.
					var weakHandler = existingHandler.Target as IWeakEventHandler<E>;
					if (weakHandler != null) {
						var target = weakHandler.Target.Target;
						// Matching compares the target object only, not the method. If one object
						// has two weak handlers on this event, the first one in the list is
						// returned.
						if (target != null && target == value.Target)
							return weakHandler.Handler;
					}
				}
			}
			return value;
		}
	}

	#endregion
}
