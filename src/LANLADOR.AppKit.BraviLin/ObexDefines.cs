namespace LANLADOR.AppKit.BraviLin
{
    public static class ObexDefines
    {
        // Obex messages
        public const int OBEX_ABORT = 0xff;
        public const int OBEX_CONNECT = 0x80;
        public const int OBEX_DISCONNECT = 0x81;
        public const int OBEX_PUT = 0x02;
        public const int OBEX_PUT_END = 0x82;
        public const int OBEX_RESPONSE_CONTINUE = 0x90;
        public const int OBEX_RESPONSE_OK = 0xa0;
        public const int OBEX_RESPONSE_SUCCESS = 0xa0;

        // This assumes that the only people using this code are connecting from Android or iOS devices and do not send
        // the connection id or connect bytes.  And based on  our findings with FLEXSCAN, there are no headers either
        public static readonly byte[] OBEX_ABORT_MSG = {0xff, 0x00, 0x03};
        public static readonly byte[] OBEX_CONNECT_REQUEST_MSG = {0x80, 0x00, 0x07, 0x10, 0x00, 0xff, 0xff};
        public static readonly byte[] OBEX_CONNECT_RESPONSE_MSG = {0xa0, 0x00, 0x07, 0x10, 0x00, 0x40, 0x00};
        public static readonly byte[] OBEX_DEFAULT_RESPONSE_MSG = {0xa0, 0x00, 0x03};
        public static readonly byte[] OBEX_DISCONNECT_RESPONSE_MSG = {0xa0, 0x00, 0x03};

        public static readonly byte[] OBEX_PUT_END_RESPONSE_MSG = {0xa0, 0x00, 0x03};
        public static readonly byte[] OBEX_PUT_RESPONSE_MSG = {0x90, 0x00, 0x03};
    }
}
