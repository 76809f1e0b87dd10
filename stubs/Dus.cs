// Stand-in for the Dus tracing and assertion library (Ixvera.Proglibs.Dus): traces go to standard error.
using System;
using System.Runtime.CompilerServices;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Trace1(string msg = "", [CallerMemberName] string caller = "") => Console.Error.WriteLine("T1 " + caller + ": " + msg);

        public static void Trace2(string msg = "", [CallerMemberName] string caller = "") => Console.Error.WriteLine("T2 " + caller + ": " + msg);

        public static void Assert(bool condition, string msg = "")
        {
            if (!condition)
            {
                throw new InvalidOperationException("Assertion failed: " + msg);
            }
        }
    }
}
