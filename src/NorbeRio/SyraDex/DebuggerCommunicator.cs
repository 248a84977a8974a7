/*
 * Runs one TCP session with the debugger peer and exchanges newline-terminated command lines over
 * it. Connect opens the socket and reports each state change. ProcessClient starts a reader and a
 * writer on pool threads and blocks until both have signalled their events. The reader splits
 * incoming text into lines and raises ReceivedCommand for each one that parses. SendCommand adds
 * lines to a locked queue that the writer drains. Both loops stop when the shared cancel event is
 * set or either side sees the peer close, which clears IsConnectedToClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NorbeRio.SyraDex
{
    public class DebuggerCommunicator
    {
        public enum ConnectionStates
        {
            NotConnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Owned by the caller and shared with it; ProcessClient resets it at the start of each
        /// session so that an earlier cancel does not end the new one.
        /// </summary>
        private readonly ManualResetEvent CancelEvent;
        /// <summary>
        /// Set by the reader and the writer as they finish; ProcessClient waits on both before
        /// closing the stream.
        /// </summary>
        private readonly ManualResetEvent ReadEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent WriteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Read and cleared by the reader, the writer and SendCommand on different threads;
        /// clearing it from either loop also stops the other loop within about 10 ms.
        /// </summary>
        public volatile bool IsConnectedToClient;

        private List<string> dataToSend = new List<string>();

        private ConnectionStates mConnectionState;
        public ConnectionStates ConnectionState
        {
            get
            {
                return mConnectionState;
            }
            private set
            {
                mConnectionState = value;
            }
        }

        public event Action ConnectionStateChanged;

        public void ChangeConnectionState(ConnectionStates newState)
        {
            ConnectionState = newState;
            if (ConnectionStateChanged != null)
                ConnectionStateChanged();
        }

        public event Action<DebuggerCommand> ReceivedCommand;

        protected void OnReceivedCommand(DebuggerCommand command)
        {
            if (ReceivedCommand != null)
                ReceivedCommand(command);
        }

        public DebuggerCommunicator(ManualResetEvent cancelEvent)
        {
            CancelEvent = cancelEvent;
            ConnectionState = ConnectionStates.NotConnected;
        }

        /// <summary>
        /// Reports Connecting, then Connected once the socket opens, and always NotConnected at the
        /// end, even when the TcpClient constructor throws. ConnectionStateChanged is raised on the
        /// thread that calls this method.
        /// </summary>
        public void Connect(string serverAddress, int port)
        {
            ChangeConnectionState(ConnectionStates.Connecting);
            try
            {
                System.Threading.Thread.Sleep(1000);
                using (TcpClient client = new TcpClient(serverAddress, port))
                {
                    ChangeConnectionState(ConnectionStates.Connected);
                    ProcessClient(client);
                }
            }
            finally
            {
                ChangeConnectionState(ConnectionStates.NotConnected);
            }
        }

        public void ProcessClient(TcpClient client)
        {
            //Raz de l'evenement d'arret
            CancelEvent.Reset();

            //RAZ des evenements de lecture et d'ecriture
            ReadEvent.Reset();
            WriteEvent.Reset();

            IsConnectedToClient = true;
            // Turns off Nagle batching so that each short command line goes out at once.
            client.NoDelay = true;
            client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, true);

            NetworkStream stream = client.GetStream();

            // The reader and the writer each take the same NetworkStream as their state object.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReadFromStream), stream);
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteToStream), stream);

            //Attend que le lecteur ait fini sa lecture
            ReadEvent.WaitOne();

            //Attend que l'ecrivain ait tout ecrit
            WriteEvent.WaitOne();

            //On ferme proprement le stream
            stream.Close();
            // Cleared only after both loops have ended, so SendCommand accepts new lines for the
            // whole session.
            IsConnectedToClient = false;
        }

        public void ReadFromStream(object obj)
        {
            NetworkStream stream = (NetworkStream)obj;
            // The reader is built once per session, so text that was buffered but not yet split
            // does not carry over into the next connection.
            StreamReader sr = new StreamReader(stream, Encoding.UTF8);
            //Une lecture peut amener plusieurs lignes, ou le debut d'une ligne : la suite attend ici
            string received = "";
            char[] buffer = new char[4096];

            //Attend les donnees
            while (!CancelEvent.WaitOne(10, false) && IsConnectedToClient)
            {
                //Poll repond aussi quand l'autre cote a ferme la connexion : Read rend alors 0, ou echoue
                while (stream.Socket.Poll(0, SelectMode.SelectRead))
                {
                    int count = 0;
                    try
                    {
                        // A failed read is caught so that count stays 0 and is handled like the
                        // peer closing the connection.
                        count = sr.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException)
                    {
                    }
                    // A read of 0 means the peer closed the stream; clearing the flag ends this
                    // loop and also makes the writer finish.
                    if (count == 0)
                    {
                        IsConnectedToClient = false;
                        break;
                    }
                    received += new string(buffer, 0, count);
                    int end;
                    // With received "AB\r\nCD", the line "AB" is raised and "CD" stays buffered
                    // until its newline arrives.
                    while ((end = received.IndexOf('\n')) >= 0)
                    {
                        string data = received.Substring(0, end).TrimEnd('\r');
                        received = received.Substring(end + 1);
                        DebuggerCommand cmd = DebuggerCommand.CreateFromEscapedData(data);
                        // Lines that do not parse into a command are dropped.
                        if (cmd != null)
                            OnReceivedCommand(cmd);
                    }
                }
            }

            ReadEvent.Set();
        }

        public void WriteToStream(object obj)
        {
            NetworkStream stream = (NetworkStream)obj;

            //Il faut initialiser le stream a chaque fois qu'on se connecte
            StreamWriter sw = new StreamWriter(stream, Encoding.UTF8);
            sw.AutoFlush = true;

            // One last pass after the cancel, so that everything queued is written
            bool cancelled = false;
            while (!cancelled)
            {
                // The stop test comes before the queue is drained, so the pass on which a cancel
                // is seen still writes everything queued up to that moment.
                cancelled = CancelEvent.WaitOne(10, false) || !IsConnectedToClient;
                string[] dataToSendCopy = null;

                // The queue is swapped out under the lock and written outside it, so SendCommand
                // never waits on the network.
                lock (dataToSend)
                {
                    if (dataToSend.Count > 0)
                    {
                        dataToSendCopy = dataToSend.ToArray();
                        dataToSend.Clear();
                    }
                }

                if (dataToSendCopy != null)
                {
                    try
                    {
                        for (int i = 0; i < dataToSendCopy.Length; i++)
                        {
                            sw.WriteLine(dataToSendCopy[i]);
                            // Each line is followed by a 30 ms pause, so a batch of n lines takes
                            // at least n × 30 ms to send.
                            System.Threading.Thread.Sleep(30);
                        }

                        sw.Flush();
                    }
                    catch (IOException)
                    {
                        //L'autre cote a ferme la connexion
                        IsConnectedToClient = false;
                    }
                }
            }

            // Releases ProcessClient, which is waiting on this event after the reader's.
            WriteEvent.Set();
        }

        /// <summary>
        /// Envoi une commande au Viewer
        /// </summary>
        public void SendCommand(DebuggerCommand command)
        {
            // While no session is active, commands are dropped silently rather than kept for a
            // later connection.
            if (IsConnectedToClient == false)
                return;

            lock (dataToSend)
            {
                dataToSend.Add(command.ToEscapeSequence());
            }
        }

        /// <summary>
        /// Envoi une commande (texte) a l'editeur
        /// </summary>
        public void SendCommand(string inputLine)
        {
            // Text that does not parse into a command is not sent.
            DebuggerCommand command = DebuggerCommand.CreateFromLine(inputLine);
            if (command != null)
                SendCommand(command);
        }

        /// <summary>
        /// Envoi un message de trace a l'editeur
        /// </summary>
        public void SendMessage(string message)
        {
            // A trace message goes out as a LOG command whose argument is the message text.
            SendCommand(DebuggerCommand.Create("LOG", message));
        }

        internal void SignalCancel()
        {
            // Both loops check this event every 10 ms, and the writer makes one last pass over the
            // queue before it stops.
            CancelEvent.Set();
            //Attend que tous les threads se soient arretes et aient ferme proprement le flux
            System.Threading.Thread.Sleep(1000);
        }
        
    }
}
