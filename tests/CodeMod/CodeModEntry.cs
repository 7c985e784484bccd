using UnityEngine;

// The mod's entry point: the game gives it its own persistent object when the mod loads.
public class CodeModEntry : HospitalMod
{
    public void Awake()
    {
        Debug.Log("CodeModEntry awake");
    }
}
