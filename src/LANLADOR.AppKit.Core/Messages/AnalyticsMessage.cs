/*
 * Messenger payload naming an analytics event with string properties; the three constructors give
 * an empty, a single-entry or a caller-supplied property dictionary.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace LANLADOR.AppKit.Core.Messages
{
    public class AnalyticsMessage : MessageBase
    {
        public string Name;
        public Dictionary<string, string> Props;
        public AnalyticsMessage(string Name)
        {
            this.Name = Name;
            this.Props = new Dictionary<string, string>();
        }
        public AnalyticsMessage(string Name, string PropName, string Prop)
        {
            this.Name = Name;
            this.Props = new Dictionary<string, string>();
            // Dictionary.Add throws when PropName is null.
            this.Props.Add(PropName, Prop);
        }

        public AnalyticsMessage(string Name, Dictionary<string, string> Props)
        {
            this.Name = Name;
            // Keeps the caller's dictionary reference, so the caller's later edits show here, and
            // a null argument leaves Props null.
            this.Props = Props;
        }
    }
}
