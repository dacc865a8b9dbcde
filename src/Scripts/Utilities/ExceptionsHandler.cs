/*
 * Counts log messages of type Exception through a log callback registered in Awake. It echoes each
 * one with its stack trace and shows the running count on screen every OnGUI.
 */
using System;
using UnityEngine;

public sealed class ExceptionHandler : MonoSingletonAuto<ExceptionHandler> {
    private int m_ExceptionCount = 0;

    void Awake()
    {
        Application.RegisterLogCallback(new Application.LogCallback(this.HandleException));
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            m_ExceptionCount++;
            Debug.Log(string.Format("{0}: {1}\n{2}", type, condition, stackTrace));
        }
    }

    void OnGUI()
    {
        GUILayout.Label(string.Format("Exception Count: {0}", m_ExceptionCount));
    }
}
