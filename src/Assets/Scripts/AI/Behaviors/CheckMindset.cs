/*
 * Conditional that alternates a bot between Strategizing, reported as Success, and Reflecting,
 * reported as Failure. Each state lasts at least the bot's mindset duration. When that elapses, a
 * new state is drawn using the reflection chance and stored in the shared mindset state and
 * timestamp.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using RalriVia.Core;
using UnityEngine;
using AiTools = Assets.Scripts.AI.Behaviors.AiTools;

public class CheckMindset : Conditional {
    public SharedMindsetState SharedMindsetState;
    public SharedFloat TimeOfLastMindset;

    protected BaseUnit Unit;

    private int _recurringReflections;
    private int _maxRecurringReflections;
    private float _reflectionChance;
    private float _mindsetStateDuration;

    public override void OnAwake() {
        base.OnAwake();
        GetBotParamaters();
    }

    /// <summary>
    /// Parameters come from the unit type and the player's arena; if none are found the fields stay
    /// 0, so a new state is drawn every tick and reflection never occurs.
    /// </summary>
    private void GetBotParamaters() {
        Unit = GetComponent<BaseUnit>();
        BotParameters botParamaters = AiTools.GetBotParameters(Unit.Type, Unit.PlayerController.ServerController.PlayerArena);
        if (botParamaters == null) {
            UnityEngine.Debug.LogError($"No bot parameters for bot { Unit.PlayerController.ServerController.PlayerName }, probably because arena is { Unit.PlayerController.ServerController.PlayerArena }");
        } else {
            _reflectionChance = botParamaters.ReflectionChance;
            _mindsetStateDuration = botParamaters.MindsetStateDuration;
            _maxRecurringReflections = botParamaters.MaxRecurringReflections;
        }
    }

    public override TaskStatus OnUpdate() {

        var reachedMindsetTimeGap = Time.time - TimeOfLastMindset.Value >= _mindsetStateDuration;
        return !reachedMindsetTimeGap? GetStatusByCurrentMindset() : SetNewState();
    }

    private TaskStatus SetNewState() { 
        var isReflectionRandom = false;

        TimeOfLastMindset = Time.time;
        // Consecutive reflections are capped; for example, with a maximum of 2, after two
        // reflections in a row the next pick is forced to Strategizing and the count resets.
        if (_recurringReflections < _maxRecurringReflections) {
            var reflectionResult = Random.value;
            isReflectionRandom = reflectionResult <= _reflectionChance;
        }

        UpdateRecurringReflection(isReflectionRandom);
        SetSharedMindState(isReflectionRandom ? MindsetState.Reflecting : MindsetState.Strategizing);
        return GetStatusByCurrentMindset();
    }

    private TaskStatus GetStatusByCurrentMindset() {
        // Any state other than Strategizing yields Failure.
        return SharedMindsetState.Value == MindsetState.Strategizing ? TaskStatus.Success : TaskStatus.Failure;
    }

    private void UpdateRecurringReflection(bool isReflecting) {
        if (isReflecting) {
            _recurringReflections++;
        } else {
            _recurringReflections = 0;
        }
    }

    private void SetSharedMindState(MindsetState state) {
        SharedMindsetState.SetValue(state);
    }
}
