/*
 * Defines the one-way shutdown contract both consoles share, and the console mode values read from
 * the multiconsoleMode setting.
 */
using System.ServiceModel;

namespace ConsoleService
{
    [ServiceContract]
    public interface IConsoleService
    {
        [OperationContract(IsOneWay = true)]
        void shutdown();
    }

    public static class MulticlientsModes
    {
        public const int SingleConsole = 0;
        public const int MasterConsole = 1;
        public const int SlaveConsole = 2;
    }
}
