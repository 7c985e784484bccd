/*
 * MonoBehaviour base with a static type registry; IsPersistent defaults to false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HospitalMod : MonoBehaviour
{
    public static Dictionary<string, Type> sm_modTypes = new Dictionary<string, Type>();

    public virtual bool IsPersistent()
    {
        return false;
    }
}
