/*
 * Parses user commands and either handles them locally or forwards them to the server through a
 * DebuggerCommunicator. CONNECT parses an optional "host:port" argument and starts a blocking
 * connection session on a pool thread. ABOUT is left to the subclass. Every other command is
 * queued for sending when connected. The client and its communicator share one ManualResetEvent,
 * so Disconnect stops the session's read and write loops.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace NorbeRio.SyraDex
{
    //Classe cherchant le serveur et dialogue avec lui
    public abstract class DebuggerClient
    {
        /// <summary>
        /// Raised by ReportErrorMessage; connection failures reach it from the pool thread that
        /// runs ConnectToClient, not from the caller's thread.
        /// </summary>
        public event Action<string> NewErrorMessage;

        public DebuggerCommunicator Communicator { get; private set; }
        public bool IsLocalClient { get; private set; }

        //Met fin a la communication depuis l'IDE
        public void Disconnect()
        {
            Communicator.SignalCancel();
        }

        /// <summary>
        /// Handed to the communicator in the constructor; setting it through SignalCancel ends both
        /// stream loops of the current session.
        /// </summary>
        private ManualResetEvent CancelEvent = new ManualResetEvent(false);

        protected abstract void ProcessAboutCommand();

        public DebuggerClient()
        {
            Communicator = new DebuggerCommunicator(CancelEvent);
        }

        public void ReportErrorMessage(String error)
        {
            if (NewErrorMessage != null)
                NewErrorMessage(error);
        }

        /// <summary>
        /// Tentative de connexion avec le processus IDE ou le client distant
        /// </summary>
        private void ConnectToClient(string adresse, int port)
        {
            try
            {
                IsLocalClient = (adresse == "127.0.0.1");
                // Blocks for the whole session and returns only after the connection has closed;
                // socket errors are caught below and turned into error messages.
                Communicator.Connect(adresse, port);
            }
            catch (Exception e)
            {
                ReportErrorMessage(e.Message);
            }
        }

        public void ProcessUserCommand(DebuggerCommand command)
        {
            string cmd = command.Command;

            switch (cmd)
            {
                case "CONNECT":
                    ProcessConnectCommand(command);
                    return;

                case "ABOUT":
                    ProcessAboutCommand();
                    return;
            }
            // A command other than CONNECT or ABOUT is rejected with an exception while
            // disconnected, and queued for sending once connected.
            if (Communicator.ConnectionState != DebuggerCommunicator.ConnectionStates.Connected)
                throw new ArgumentOutOfRangeException(command.Command, "Unknown command");

            Communicator.SendCommand(command);
        }

        void ProcessConnectCommand(DebuggerCommand command)
        {
            // port par defaut
            int port = DebuggerServer.DefaultPort;
            // adresse par defaut
            string adresse = "127.0.0.1";

            if (command.Args.Count > 0)
            {
                adresse = command.Args[0];

                if (adresse.Contains(':'))
                {
                    int n = adresse.IndexOf(':');
                    port = int.Parse(adresse.Substring(n + 1));
                    adresse = adresse.Substring(0, n);
                }
            }

            // Connect blocks until the session ends, so it runs on a pool thread to keep the
            // caller free.
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate { ConnectToClient(adresse, port); }));
        }

    }
}
