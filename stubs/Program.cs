// Starts the stand-ins for NetSuite and the CPORT database on the addresses of App.config.
using System;
using System.Threading;

namespace TordaDor.Stubs
{
    public static class Program
    {
        public static void Main()
        {
            new NetSuiteStub().Start();
            new SqlServerStub().Start();
            Console.WriteLine("NetSuite and CPORT stand-ins running");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
