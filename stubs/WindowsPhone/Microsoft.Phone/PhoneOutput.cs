// Stand-in for the phone's screen and speaker: what the platform shows or does is printed, one line each.
using System;

namespace Microsoft.Phone
{
    public static class PhoneOutput
    {
        public static event Action<string> Printed;

        public static void Print(string line)
        {
            Console.Out.WriteLine(line);
            Printed?.Invoke(line);
        }
    }
}
