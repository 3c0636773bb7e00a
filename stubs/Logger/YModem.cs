// Stand-in for a logger: YModem batch transfers of its files (sx sends, rx receives).
namespace Logger
{
    internal static class YModem
    {
        public static void Send(Device device, Session session, string args, Output output)
        {
            output.Line(Device.FileNotFound + ": " + args);
        }

        public static void Receive(Device device, Session session, string args, Output output)
        {
            output.Line(Device.FileNotFound + ": " + args);
        }
    }
}
