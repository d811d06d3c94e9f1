// Stand-in for Java.Util.UUID: the service record UUID the RFCOMM server is opened with.
using System;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        /// <summary>Parses "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" (throws FormatException otherwise).</summary>
        public static UUID FromString(string name)
        {
            return new UUID(Guid.ParseExact(name, "D"));
        }

        public override string ToString() => value.ToString("D");
    }
}
