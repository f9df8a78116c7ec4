/*
 * Wraps one status text as event data; the constructor stores the given string unchanged in a
 * public, writable field.
 */
using System;
using Xamarin.Forms;
using Honeywell.AIDC.CrossPlatform;
using Honeywell.AIDC.CrossPlatform.External.Scanners;
using Xamarin.Essentials;

namespace LanvaTix
{
    class StatusEventArgs : EventArgs
    {
        public string Message;
        public StatusEventArgs(string message)
        {
            Message = message;
        }
    }
}
