// Stand-in for StateKit (Prime31): a state machine that makes each state from its Type on first use.
using System;
using System.Collections.Generic;

public abstract class SKState<T>
{
    protected SKStateMachine<T> _machine;
    protected T _context;

    internal void setMachineAndContext(SKStateMachine<T> machine, T context)
    {
        _machine = machine;
        _context = context;
    }

    public virtual void begin() { }
    public virtual void reason() { }
    public abstract void update(float deltaTime);
    public virtual void end() { }
}

public class SKStateMachine<T>
{
    T _context;
    Dictionary<Type, SKState<T>> _states = new Dictionary<Type, SKState<T>>();

    public SKState<T> currentState { get; private set; }
    public event Action onStateChanged;

    public SKStateMachine(T context, SKState<T> initialState)
    {
        _context = context;
        initialState.setMachineAndContext(this, context);
        _states[initialState.GetType()] = initialState;
        currentState = initialState;
        currentState.begin();
    }

    public T GetContext()
    {
        return _context;
    }

    public void update(float deltaTime)
    {
        currentState.reason();
        currentState.update(deltaTime);
    }

    public void changeState<R>() where R : SKState<T>
    {
        changeState(typeof(R));
    }

    public void changeState(Type type)
    {
        if (currentState.GetType() == type)
            return;
        SKState<T> state;
        if (!_states.TryGetValue(type, out state))
        {
            state = (SKState<T>)Activator.CreateInstance(type);
            state.setMachineAndContext(this, _context);
            _states[type] = state;
        }
        currentState.end();
        currentState = state;
        currentState.begin();
        if (onStateChanged != null)
            onStateChanged();
    }
}
