/*
 * Signals the command dispatcher that new commands were queued (or that it should stop). The
 * dispatcher waits on CommandsChanged between its rounds. When it runs as its own program, the
 * signal reaches it as a datagram on 127.0.0.1 (appSettings "DispatcherPort", default 19597), which
 * its Listen() turns into the same event.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    public enum DispatcherCommands
    {
        DATA_WAS_CHANGED,
        STOP
    }

    public static class DispatcherController
    {
        public static readonly AutoResetEvent CommandsChanged = new AutoResetEvent(false);

        public static volatile bool StopRequested;

        private static int Port => int.TryParse(ConfigurationManager.AppSettings["DispatcherPort"], out int port) ? port : 19597;

        public static void SendCommandAction(DispatcherCommands command)
        {
            Signal(command);
            try
            {
                using (var client = new UdpClient())
                {
                    byte[] message = Encoding.ASCII.GetBytes(command.ToString());
                    client.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, Port));
                }
            }
            catch (SocketException e)
            {
                PatchAutomationLog.Log.Warn("Dispatcher not signalled: " + e.Message);
            }
        }

        /// <summary>Receives the signals of other processes (the dispatcher program calls this once).</summary>
        public static void Listen()
        {
            var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            var thread = new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    string text = Encoding.ASCII.GetString(server.Receive(ref from));
                    if (Enum.TryParse(text, out DispatcherCommands command))
                        Signal(command);
                }
            }) { IsBackground = true, Name = "DispatcherController" };
            thread.Start();
        }

        private static void Signal(DispatcherCommands command)
        {
            if (command == DispatcherCommands.STOP)
                StopRequested = true;
            CommandsChanged.Set();
        }
    }
}
