/*
 * Holds an immutable pair: a time value and a callback that is told whether the call is a first
 * execution.
 */
namespace Assets.Scripts.Abilities.Base
{
	public class QueuedAbilityAction
	{
		public float Time { get; private set; }
		public QueuedAbilityDelegate Action { get; private set; }

		public QueuedAbilityAction(float time, QueuedAbilityDelegate action)
		{
			Time = time;
			Action = action;
		}

		public delegate void QueuedAbilityDelegate(bool isFirstExecution);
	}
}
