// Global namespace, like TutorialAI and the tutorial steps that name it without a using.
// What a tutorial dummy's behavior tree does; the value is the tree's State variable (the tutorial steps also
// compare the resolved state with these numbers: 2 idle, 3 attacking a target).
public enum BotBehavior
{
    GoTo = 0,
    Follow = 1,
    Idle = 2,
    Attack = 3
}
