/// <summary>
/// Basic Finite State Machine setup
/// 
/// Implemented based on explanation found here:
/// http://wiki.unity3d.com/index.php?title=Finite_State_Machine
/// </summary>
using System;
using UnityEngine;

/// <summary>
/// State machine indexed by enum values cast to int; T must be an enum whose values run from 0 to
/// below the count.
/// </summary>
public class FSM<T> where T : struct, IConvertible
{
    public delegate void stateFunction();
    protected struct FSMNode
    {
        public stateFunction enter;
        public stateFunction fixedUpdate;
        public stateFunction update;
        public stateFunction exit;

        /// <summary>
        /// Holds one optional callback per destination state, run when leaving this state for that
        /// one.
        /// </summary>
        public stateFunction[] transitions; // stored in this directional format for
                                            // cleaner looking lookup code in changeState.

        public FSMNode(stateFunction en, stateFunction fUp, stateFunction up, stateFunction ex, int maxStates)
        {
            enter = en;
            fixedUpdate = fUp;
            update = up;
            exit = ex;

            transitions = new stateFunction[maxStates];
        }

        public void addTransition(int nextState, stateFunction func)
        {
            transitions[nextState] = func;
        }

        public void checkTransition(int newState)
        {
            if (transitions[newState] != null)
                transitions[newState]();
        }
    }

    private FSMNode[] states;
    private int currentState;

    public FSM(T numStates, T startingState)
    {
        states = new FSMNode[numStates.ToInt32(null)];
        currentState = startingState.ToInt32(null);
    }

    public void addState(T stateID,
            stateFunction enter, stateFunction fixedUpdate, stateFunction update, stateFunction exit)
    {
        // Passes the table size so each node can hold a transition to any state.
        states[stateID.ToInt32(null)] = new FSMNode(enter, fixedUpdate, update, exit, states.Length);
    }

    public void addTransition(T prevState, T nextState,
        stateFunction func) 
    {
        states[prevState.ToInt32(null)].addTransition(nextState.ToInt32(null), func);
    }

    public void changeState(T nextState)
    {
        int stateID = nextState.ToInt32(null);
        // Re-entering the current state is a no-op, so enter and exit never fire twice.
        if (stateID == currentState) return; // Can't change states to this same state.

        // Exit from previous state (logic not transition in event)
        if (states[currentState].exit != null)
            states[currentState].exit();

        // Call specific transition function (if any) that was setup during initialization
        states[currentState].checkTransition(stateID);

        // Enter new state
        if (states[stateID].enter != null)
            states[stateID].enter();

        // Finally change current state
        currentState = stateID;        
    }

    // Call this in update routine to execute the proper state's method functionality
    public void update()
    {
        if (states[currentState].update != null)
            states[currentState].update();
    }

    public void fixedUpdate()
    {
        if (states[currentState].fixedUpdate != null)
            states[currentState].fixedUpdate();
    }

    // Two Functions to smooth out synchronization of network objects using an FSM
    public int GetInternalStateValue()
    {
        return currentState;
    }

    /// <summary>
    /// Same as changeState but with a raw int; an out-of-range value throws on the array.
    /// </summary>
    public void ForceInternalStateChange(int newState)
    {
        if (newState == currentState) return; // Can't change states to this same state.

        // Exit from previous state (logic not transition in event)
        if (states[currentState].exit != null)
            states[currentState].exit();

        // Call specific transition function (if any) that was setup during initialization
        states[currentState].checkTransition(newState);

        // Enter new state
        if (states[newState].enter != null)
            states[newState].enter();

        // Finally change current state
        currentState = newState;
    }
}
