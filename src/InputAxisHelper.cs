/*
 * Reports a key as pressed only on the first call where its input axis is nonzero after reading
 * zero, so a held key returns true once. State is kept per axis name and starts as released.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputAxisHelper
{
    public static InputAxisHelper Instance = new InputAxisHelper();

    private Dictionary<string, State> states = new Dictionary<string, State>();

    public bool KeyPressed(ConfigurableKey key)
    {
        var keyName = key.GetName();
        if (!states.ContainsKey(keyName))
        {
            states[keyName] = State.RELEASED;
        }

        State state = states[keyName];

        float value = Input.GetAxis(keyName);

        if(value == 0)
        {
            states[keyName] = State.RELEASED;
            return false;
        }

        if(state == State.RELEASED)
        {
            states[keyName] = State.PRESSED;
            return true;
        }

        return false;
    }
}
