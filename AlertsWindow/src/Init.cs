/*
 * Reads the command-line arguments once at start, keeping an app version and a taskbar flag in
 * static fields and showing a welcome panel on request. Update then counts down a three-second
 * delay, which is skipped when the welcome panel is shown. It also waits until OnWelcomeClick
 * confirms the panel, if one is pending, before it sets the static isInitiated flag and calls
 * Utility.SetTopmost. PluginManager polls isInitiated to know when this delayed setup has run.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Init : MonoBehaviour
{
    /// <summary>
    /// Seconds left before delayed init; InitUI zeroes it so the welcome path skips the wait.
    /// </summary>
    private float timer = 3;
    public static string appVersion;

    public static bool showTaskBarIcon;

    public static bool isInitiated;

    /// <summary>
    /// Starts true so init is not blocked when no welcome panel is requested; InitUI clears it and
    /// OnWelcomeClick restores it.
    /// </summary>
    private bool isWelcomeProcessed = true;

    public GameObject welcomeUI;

    public Button buttonMakeTransparent;

    private void Start()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs() != null ? Environment.GetCommandLineArgs() : new string[0];
        Debug.Log(string.Format("Environment args {0}", commandLineArgs.Length));
        for (var i = 0; i < commandLineArgs.Length; i++)
        {
            var arg = commandLineArgs[i];
            Debug.Log("parsed argument " + arg);
            if (arg == "-chaos_tricks_app")
            {
                // The value is the following argument, which the loop still visits as an argument
                // of its own; a trailing flag with no value records a marker string instead.
                if (i + 1 < commandLineArgs.Length)
                {
                    appVersion = commandLineArgs[i + 1];
                }
                else
                {
                    appVersion = "wrong data";
                }
            }
            else if (arg == "-show_taskbar_icon")
            {
                showTaskBarIcon = true;
            }
            else if (arg == "-show_welcome_ui")
            {
                InitUI();
            }
        }
    }

    private void InitUI()
    {
        Debug.Log("InitUI triggered");
        timer = 0;
        if (welcomeUI != null)
        {
            welcomeUI.SetActive(true);
            var buttonText = welcomeUI.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.text = "Make window transparent";
            }
        }

        // The flag is cleared only when the button is assigned; without it, init goes ahead
        // without waiting for a click.
        if (buttonMakeTransparent != null)
        {
            Debug.Log("isWelcomeProcessed changed to false");
            isWelcomeProcessed = false;
        }
    }

    public void OnWelcomeClick()
    {
        isWelcomeProcessed = true;
        Debug.Log("OnWelcomeClick triggered");
        welcomeUI.SetActive(false);
    }

    private void Update()
    {
        // Static flag makes Update a no-op after the first init.
        if (isInitiated)
        {
            return;
        }
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            return;
        }
        if (isWelcomeProcessed)
        {
            Debug.Log("Delayed init triggered");
            isInitiated = true;
            Utility.SetTopmost();
        };
    }
}
