// Stand-in for the platform's lifetimes and signals.
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace JetBrains.DataFlow
{
	/// <summary>
	/// A span of time; the actions added to it run, last first, when it ends.
	/// </summary>
	public sealed class Lifetime
	{
		[NotNull] private readonly Stack<Action> myActions = new Stack<Action>();

		internal void AddAction([NotNull] Action action)
		{
			lock (myActions) myActions.Push(action);
		}

		internal void Terminate()
		{
			while (true)
			{
				Action action;
				lock (myActions)
					if (!myActions.TryPop(out action)) return;
				action();
			}
		}
	}

	public static class Lifetimes
	{
		/// <summary>
		/// Calls <paramref name="action"/> with a lifetime that ends when it returns.
		/// </summary>
		public static T Using<T>([NotNull] Func<Lifetime, T> action)
		{
			var lifetime = new Lifetime();
			try
			{
				return action(lifetime);
			}
			finally
			{
				lifetime.Terminate();
			}
		}
	}

	/// <summary>
	/// Items that each stay in the list until the lifetime they were added for ends.
	/// </summary>
	public sealed class LifetimedList<T> : IEnumerable<T>
	{
		[NotNull] private readonly List<T> myItems = new List<T>();

		public void Add([NotNull] Lifetime lifetime, [NotNull] T item)
		{
			lock (myItems) myItems.Add(item);
			lifetime.AddAction(() =>
			{
				lock (myItems) myItems.Remove(item);
			});
		}

		public IEnumerator<T> GetEnumerator()
		{
			lock (myItems) return new List<T>(myItems).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A named event that handlers hear for as long as their lifetime lasts.
	/// </summary>
	public sealed class SimpleSignal
	{
		[NotNull] private readonly string myName;
		[NotNull] private readonly LifetimedList<Action<bool>> myHandlers = new LifetimedList<Action<bool>>();

		public SimpleSignal([NotNull] string name)
		{
			myName = name;
		}

		public void Advise([NotNull] Lifetime lifetime, [NotNull] Action<bool> handler)
		{
			myHandlers.Add(lifetime, handler);
		}

		public void Fire(bool value)
		{
			foreach (var handler in myHandlers) handler(value);
		}

		public override string ToString()
		{
			return myName;
		}
	}
}
