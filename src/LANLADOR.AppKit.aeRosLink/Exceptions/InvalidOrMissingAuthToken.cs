/*
 * Exception carrying an auth token in its public CurrentAuthToken field.
 */
using System;

namespace LANLADOR.AppKit.aeRosLink.Exceptions
{
    public class InvalidOrMissingAuthToken : Exception
    {
        public string CurrentAuthToken;
    }
}
