/*
 * Runs an action on the UI thread: inline when already there, otherwise queued without waiting; a
 * null action is ignored.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

public static class ThreadHelper
{
    public static void RunOnMainThread(Action function)
    {
        if (function != null)
        {
            if (MainThread.IsMainThread)
                function();
            else Device.BeginInvokeOnMainThread(function);
        }
    }
}
