// Stands in for the test sequencer that loads pDotWrapper.dll on the station: it creates one
// pDotWrapper, passes each parameter line from standard input to AME_Function and prints the
// reply, calling again a second later with the same line while the reply is Result=WAIT.
using System;
using System.Threading;

namespace Sequencer
{
    class Program
    {
        static void Main()
        {
            var wrapper = new pDotWrapper.pDotWrapper();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string reply = wrapper.AME_Function(line);
                while (reply.StartsWith("Result=WAIT"))
                {
                    Thread.Sleep(1000);
                    reply = wrapper.AME_Function(line);
                }
                Console.WriteLine(reply);
            }
        }
    }
}
