#region USING
using System;
using System.Collections.Generic;
#endregion USING

namespace LANNOLIX.Commands
{
	/// <summary>
	/// A command that takes one parameter. Recycle hands it back once it is no longer needed.
	/// </summary>
	public interface IParamCommand<T>
	{
		void Execute(T param);

		void Recycle();
	}

	public static class ParamCommand
	{
		/// <summary>
		/// Returns a pooled command whose Execute calls action(scope, param), so the action needs
		/// no closure.
		/// </summary>
		public static IParamCommand<TParam> Obtain<TScope, TParam>(TScope scope, Action<TScope, TParam> action)
		{
			return ParamCommand<TScope, TParam>.Obtain(scope, action);
		}
	}

	/// <summary>
	/// Recycle drops the scope and action and pools the command once, however often it is called;
	/// Execute on a recycled command does nothing.
	/// </summary>
	public sealed class ParamCommand<TScope, TParam> : IParamCommand<TParam>
	{
		// Locked: RestWorkerBase's finalizer may recycle from another thread.
		private static readonly Stack<ParamCommand<TScope, TParam>> pool = new Stack<ParamCommand<TScope, TParam>>();
		private TScope scope;
		private Action<TScope, TParam> action;
		private bool recycled;

		internal static ParamCommand<TScope, TParam> Obtain(TScope scope, Action<TScope, TParam> action)
		{
			ParamCommand<TScope, TParam> command;
			lock (pool)
			{
				command = pool.Count > 0 ? pool.Pop() : new ParamCommand<TScope, TParam>();
			}

			command.scope = scope;
			command.action = action;
			command.recycled = false;
			return command;
		}

		public void Execute(TParam param)
		{
			if (action != null)
			{
				action(scope, param);
			}
		}

		public void Recycle()
		{
			lock (pool)
			{
				if (recycled)
				{
					return;
				}

				recycled = true;
				scope = default(TScope);
				action = null;
				pool.Push(this);
			}
		}
	}
}
