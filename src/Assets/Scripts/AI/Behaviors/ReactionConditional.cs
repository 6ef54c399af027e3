/*
 * Base for conditionals whose positive result must hold for a reaction time before it counts.
 * Subclasses report raw results through Reaction. Unless the delay is disabled, a
 * ConditionalCounter on the same GameObject tracks when each conditional began succeeding and
 * which one currently holds. The delay comes from the bot parameters for the player's arena, or
 * stays 0.1 seconds when none exist.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class ReactionConditional : Conditional
    {
        private ConditionalCounter _counter;
        public SharedBool disableReactionDelay;

        protected BaseUnit _unit;
        private float _reactionTime = 0.1f;

        public override void OnAwake()
        {
            base.OnAwake();
            _unit = GetComponent<BaseUnit>();

            // With the delay disabled no counter is fetched, and Reaction never touches it.
            if (disableReactionDelay.Value)
            {

            }else
            { 
                _counter = GetComponent<ConditionalCounter>();
                var bot = _unit.Type.GetBotParameters(_unit.PlayerController.ServerController.PlayerArena);
                if (bot == null)
                {
                    Debug.LogError("No bot parameters for bot " + _unit.PlayerController.ServerController.PlayerName + ", probably because arena is " + _unit.PlayerController.ServerController.PlayerArena);
                    return;
                }

                _reactionTime = bot.Reaction;
            }
        }

        /// <summary>
        /// With a 0.1 second delay, success at 5.0 records 5.0 and returns false. At 5.1 it clears
        /// every other pending start, becomes current and returns true, and it keeps returning true
        /// while it succeeds.
        /// </summary>
        private bool CalculateReaction(bool success)
        {
            if (success)
            {
                if (_counter.IsCurrent(this))
                    return true;

                float startTime = _counter.Get(this);
                if (startTime == ConditionalCounter.DEFAULT_VALUE)
                {
                    _counter.Add(this);
                    return false;
                }
                else if (Time.time >= _reactionTime + startTime)
                {
                    _counter.Clear();
                    _counter.SetCurrent(this);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Failure drops both the current status and the pending start, so the delay
                // restarts from zero next time.
                if (_counter.IsCurrent(this))
                    _counter.SetCurrent(null);

                _counter.Remove(this);
                return false;
            }
        }

        protected TaskStatus Reaction(bool success)
        {
            
            if (disableReactionDelay.Value)
            {
                return success ? TaskStatus.Success : TaskStatus.Failure;
            }else
            { 
                return CalculateReaction(success) ? TaskStatus.Success : TaskStatus.Failure;
            }
        }
	}

}
