using System;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    /// <summary>
    /// Represents an object with additional result information.
    /// </summary>
    /// <typeparam name="T">The type of object. The object itself may be null.</typeparam>
    public class ResultTuple<T>
    {
        public T Result { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }
    }
}
