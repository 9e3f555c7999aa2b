/*
 * Tests the order in which FSM<T> runs its state callbacks. Machine builds a fresh machine whose A
 * and B callbacks append tagged entries to the shared log, and each test compares that log. xUnit
 * creates a new class instance for each test, so every test starts with an empty log.
 */
using System.Collections.Generic;
using Xunit;

// J36: FSM<T>, the state machine PlatformPhysics and EggPhysics run on.
public class FsmTests
{
    enum S { A, B, C, count }

    readonly List<string> log = new List<string>();

    FSM<S> Machine()
    {
        // Starts in A without running A's enter callback: the first logged entry is updateA, not
        // enterA.
        var fsm = new FSM<S>(S.count, S.A);
        foreach (S s in new[] { S.A, S.B })
        {
            // Since C# 5, foreach gives each pass its own s, so each lambda logs the state it was
            // added for.
            fsm.addState(s, () => log.Add("enter" + s), () => log.Add("fixed" + s), () => log.Add("update" + s), () => log.Add("exit" + s));
        }
        // C has only null callbacks; the test shows that update and fixedUpdate in C log nothing
        // and do not throw.
        fsm.addState(S.C, null, null, null, null);
        fsm.addTransition(S.A, S.B, () => log.Add("A>B"));
        return fsm;
    }

    [Fact]
    public void J36_ChangeStateRunsExitThenTransitionThenEnter()
    {
        FSM<S> fsm = Machine();
        fsm.update();
        fsm.fixedUpdate();
        fsm.changeState(S.B);
        fsm.update();
        fsm.fixedUpdate();
        fsm.changeState(S.A);  // no transition callback from B to A
        Assert.Equal(new[] { "updateA", "fixedA", "exitA", "A>B", "enterB", "updateB", "fixedB", "exitB", "enterA" }, log);
        log.Clear();
        // The forced change still runs A's exit, which is the only log entry because C has no
        // callbacks.
        fsm.ForceInternalStateChange((int)S.C);  // a state without callbacks
        fsm.update();
        fsm.fixedUpdate();
        Assert.Equal(new[] { "exitA" }, log);
        Assert.Equal((int)S.C, fsm.GetInternalStateValue());
    }

    [Fact]
    public void ReenteringTheCurrentStateDoesNothing()
    {
        FSM<S> fsm = Machine();
        // Even with a transition from A to itself registered, entering A again logs nothing.
        fsm.addTransition(S.A, S.A, () => log.Add("A>A"));
        fsm.changeState(S.A);
        fsm.ForceInternalStateChange((int)S.A);
        Assert.Empty(log);
        fsm.changeState(S.B);
        Assert.Equal((int)S.B, fsm.GetInternalStateValue());
    }
}
