/*
 * Wraps Unity Analytics custom events behind a single shared instance. Each CreateEvent overload
 * builds a parameter dictionary from its name/value pairs and sends it, logging a warning instead
 * of throwing when the send is rejected. ReportException reduces an exception's stack trace to the
 * frames whose text mentions GLib or Solrelix, then sends one event with the exception type, that
 * short stack and the build version. IsEnabled returns false, so as written every send path
 * returns without calling Analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager
{
    /// <summary>
    /// Created once during type initialization and returned by Instance, so callers going through
    /// Instance share one m_reportedExceptionCount.
    /// </summary>
    private static readonly AnalyticsManager sm_instance = new AnalyticsManager();

    private const int MAX_REPORTED_EXCEPTIONS_PER_SESSION = 3;

    /// <summary>
    /// Counts only reports whose send returned Ok, so rejected sends do not use up the per-session
    /// cap.
    /// </summary>
    private int m_reportedExceptionCount = 0;

    public AnalyticsManager()
    {
    }

    public static AnalyticsManager Instance
    {
        get
        {
            return sm_instance;
        }
    }

    public bool IsEnabled()
    {
        return false;
    }

    /// <summary>
    /// The dictionary initializer adds keys one by one, so in the two- and three-pair overloads a
    /// repeated parameter name throws ArgumentException before anything is sent.
    /// </summary>
    public void CreateEvent(string eventName, string parameterName, string parameterValue)
    {
        if (IsEnabled())
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>() 
            {
                { parameterName, parameterValue } 
            });
            if (analyticsResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + analyticsResult);
            }
        }
    }

    public void CreateEvent(string eventName, string parameterName1, string parameterValue1, string parameterName2, string parameterValue2)
    {
        if (IsEnabled())
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>() 
            {
                { parameterName1, parameterValue1 },
                { parameterName2, parameterValue2 }
            });
            if (analyticsResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + analyticsResult);
            }
        }
    }

    public void CreateEvent(string eventName, string parameterName1, string parameterValue1, string parameterName2, string parameterValue2, string parameterName3, string parameterValue3)
    {
        if (IsEnabled())
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>() 
            {
                { parameterName1, parameterValue1 },
                { parameterName2, parameterValue2 },
                { parameterName3, parameterValue3 }
            });
            if (analyticsResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + analyticsResult);
            }
        }
    }

    /// <summary>
    /// Stores the value as a boxed int rather than converting it to a string.
    /// </summary>
    public void CreateEvent(string eventName, string parameterName, int parameterValue)
    {
        if (IsEnabled())
        {
            AnalyticsResult analyticsResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>() 
            {
                { parameterName, parameterValue } 
            });
            if (analyticsResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + analyticsResult);
            }
        }
    }

    public void ReportException(Exception e)
    {
        // The cap is checked before any work, so once three reports succeed, later exceptions are
        // ignored without even parsing the stack.
        if (IsEnabled() && m_reportedExceptionCount < MAX_REPORTED_EXCEPTIONS_PER_SESSION)
        {
            // StringSplitOptions.None keeps empty entries, but they contain neither namespace and
            // are skipped by the loop below.
            string[] lines = e.StackTrace.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);


            string fullFuncName = string.Empty;
            string shortStack = string.Empty;

            // Finding first line from our code.
            int linesCounter = 0;
            for (int i = 0; i < lines.Length; ++i)
            {
                // For a frame such as "at GLib.Map.Load () in ...", the words are split on spaces
                // and "GLib.Map.Load" is the one that matches.
                if (lines[i].Contains("GLib") || lines[i].Contains("Solrelix"))
                {
                    // Getting function name, by splitting and returnding the first occurance of the function containing our namespaces.
                    string[] words = lines[i].Split(' ');
                    for (int j = 0; j < words.Length; ++j)
                    {
                        if (words[j].Contains("GLib") || words[j].Contains("Solrelix"))
                        {
                            // Only the first matching frame becomes fullFuncName, and it is used
                            // only in the log line below.
                            if (fullFuncName == string.Empty) // we are only interesting in first occurance.
                            {
                                fullFuncName = words[j];
                            }
                            // Limits shortStack to the first two matching frames, each followed by
                            // a space, which keeps the event value short.
                            if (linesCounter < 2)
                            {
                                shortStack += words[j] + " ";
                                linesCounter++;
                            }
                            // Stops at the first matching word, so each stack line contributes at
                            // most one word.
                            break;
                        }
                    }
                }
            }

            AnalyticsResult analyticsResult = Analytics.CustomEvent("core.ExceptionInGameCode", new Dictionary<string, object>() 
            {
                { "core.ExceptionType", e.GetType().ToString() },
                { "core.ShortStack", shortStack },
                { "core.Version", DebugControllerEngine.VERSION_ID},
                { "core.FullInfo", e.GetType() + " " + shortStack + " " + DebugControllerEngine.VERSION_ID }
            });

            // These warnings are logged whether or not the send succeeds.
            Debug.LogWarning("Reported exception in function: " + fullFuncName);
            Debug.LogWarning("Reported exception in stack: " + shortStack);

            if (analyticsResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event core.Exception - " + analyticsResult);
            }
            else
            {
                m_reportedExceptionCount++;
            }
        }
    }
}
