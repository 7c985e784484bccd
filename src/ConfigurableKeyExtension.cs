/// <summary>
/// Maps each ConfigurableKey to its input axis name: CLONE gives "Clone", and any other value
/// throws ArgumentOutOfRangeException.
/// </summary>
public static class ConfigurableKeyExtension
{
    public static string GetName(this ConfigurableKey configurableKey)
    {
        switch (configurableKey)
        {
            case ConfigurableKey.CLONE:
                return "Clone";
        }

        throw new System.ArgumentOutOfRangeException(nameof(configurableKey), configurableKey, null);
    }
}
