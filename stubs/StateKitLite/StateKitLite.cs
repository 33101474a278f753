// Stand-in for the Prime31 StateKitLite library: an enum-driven state machine on a MonoBehaviour.
// The derived class's <State>_Enter, <State>_Tick and <State>_Exit methods are bound by name
// (any access, searched up the class hierarchy; missing ones are skipped). Setting currentState
// runs <Old>_Exit then <New>_Enter at once (nothing when unchanged); setting initialState sets the
// state and runs its _Enter; Update runs the current state's _Tick.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Prime31.StateKitLite
{
    public class StateKitLite<TEnum> : MonoBehaviour where TEnum : struct
    {
        class StateMethods
        {
            public Action enter, tick, exit;
        }

        Dictionary<TEnum, StateMethods> stateMethods;
        StateMethods current;
        TEnum state;

        protected float elapsedTimeInState;
        protected TEnum previousState;

        protected TEnum currentState
        {
            get { return state; }
            set
            {
                if (EqualityComparer<TEnum>.Default.Equals(state, value)) return;
                BindMethods();
                previousState = state;
                StateMethods old = current;
                state = value;
                current = stateMethods[value];
                old?.exit?.Invoke();
                elapsedTimeInState = 0f;
                // An _Exit may itself have changed the state; enter only if this state still holds.
                if (EqualityComparer<TEnum>.Default.Equals(state, value)) current.enter?.Invoke();
            }
        }

        protected TEnum initialState
        {
            set
            {
                BindMethods();
                state = value;
                current = stateMethods[value];
                elapsedTimeInState = 0f;
                current.enter?.Invoke();
            }
        }

        protected virtual void Awake()
        {
            // Bound afresh: a copy made by Instantiate must call its own methods.
            stateMethods = null;
            BindMethods();
        }

        protected virtual void Update()
        {
            elapsedTimeInState += Time.deltaTime;
            current?.tick?.Invoke();
        }

        void BindMethods()
        {
            if (stateMethods != null) return;
            stateMethods = new Dictionary<TEnum, StateMethods>();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                string name = value.ToString();
                stateMethods[value] = new StateMethods
                {
                    enter = Bind(name + "_Enter"),
                    tick = Bind(name + "_Tick"),
                    exit = Bind(name + "_Exit")
                };
            }
            current = stateMethods.TryGetValue(state, out StateMethods m) && current != null ? m : current;
        }

        Action Bind(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == typeof(void))
                    return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
            }
            return null;
        }
    }
}
