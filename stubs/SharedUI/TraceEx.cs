// Stand-in for the host's Cyrofen.GoldenGate.SharedUI.TraceEx: writes to System.Diagnostics.Trace.
namespace Cyrofen.GoldenGate.SharedUI
{
    public static class TraceEx
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void WriteLine(string message, string category)
        {
            System.Diagnostics.Trace.WriteLine(message, category);
        }
    }
}
