/*
 * Runs a blocking TCP accept loop for one named listener, configured from app settings under that
 * name: IP, port, handler type name and thread ceiling. Start claims the running flag, binds and
 * starts the socket, then accepts connections and hands each one to a newly constructed handler on
 * its own background thread. Start does not return until the loop ends. Stop is called from
 * another thread; it clears the flag and stops the socket, which interrupts the pending accept and
 * lets Start's loop exit.
 */
using System;
using PelroBex.DocumentRetrieval.Listener;
using System.Net.Sockets;
using System.IO;
using PelroBex.Util.Settings;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Configuration;
using PelroBex.Util.Remote;
using PelroBex.DocumentRetrieval.Handler;

namespace PelroBex.DocumentRetrieval.Listener.Impl
{
    public class ServerSocketRequestListener : RequestListener
    {
        protected string mName;
        protected TcpListener mListener;
        /// <summary>
        /// Changed only under a lock on this instance. Start sets it once, so any later Start call
        /// returns at once, and Stop clears it.
        /// </summary>
        protected bool mRunning = false;

        public ServerSocketRequestListener(string name)
        {
            mName = name;
        }

        public string Name { get { return mName; } }

        /// <summary>
        /// Start listening for requests - just enter the appropriate settings in your app.config
        /// and leave it at that. 
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                // A second Start returns here even while the first one is still setting up or
                // accepting.
                if (mRunning) return;
                mRunning = true;
            }

            IPAddress addr = null;
            try
            {
                addr = IPAddress.Parse(AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "ip"));
            }
            catch (FormatException fe)
            {
                throw new ApplicationException("IP address \"" + AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "ip") + "\" specified for listener \"" + Name + "\" was not a valid IP", fe);
            }

            // A non-numeric port setting throws FormatException straight from here and is not
            // wrapped, unlike a bad IP address.
            int port = int.Parse(AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "port"));
            try
            {
                mListener = new TcpListener(addr, port);
            }
            catch (IOException e) 
            {
                throw new ApplicationException("An error occurred creating a listener", e);
            }

            string requestHandlerClassName = AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "requestHandler");
            Type requestHandlerType = null;
            try
            {
                // Passing true makes an unknown type name throw instead of returning null; only a
                // FileLoadException is wrapped below.
                requestHandlerType = Type.GetType(requestHandlerClassName, true);
            }
            catch (FileLoadException flE)
            {
                throw new ApplicationException("Couldn't load request handler class \"" + requestHandlerClassName + "\"", flE);
            }
            try
            {
                mListener.Start();
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    throw new RemotingMechanismException("Cannot start remote listener on " + AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "ip") + ":" + port + ", address already in use", e);
                }
                else
                {
                    throw new RemotingMechanismException("Remote listener could not be started", e);
                }
            }
       
            while (true)
            {
                TcpClient tcpClient = null;
                try
                {
                    tcpClient = mListener.AcceptTcpClient();
                }
                catch (SocketException e)
                {
                    // Stopping the listener makes the blocked accept fail with Interrupted. The
                    // flag check separates a deliberate Stop from other interruptions, which are
                    // rethrown.
                    if (e.SocketErrorCode == SocketError.Interrupted &&
                        !mRunning)
                    {
                        // this means we've been shut off from the outside, probably
                        break;
                    }
                    else
                    {
                        throw new RemotingMechanismException("A socket error occurred accepting a connection", e);
                    }
                }
                catch (IOException ioE)
                {
                    throw new RemotingMechanismException("An error occurred accepting a connection", ioE);
                }

                // The ceiling setting is read and parsed again for every accepted connection. Only
                // a value of zero or less lets the connection reach a handler; a positive value
                // ends Start with this exception.
                if (int.Parse(AppSettingsHelper.GetAppSettings("tornenia/documentRetrieval/" + Name + "/serverSocketRequestListener", "threadCeiling")) > 0) throw new ConfigurationErrorsException("The ServerSocketRequestListener \"" + this.Name + "\" cannot work with a non-zero ceiling value");
                else
                {
                    // a connection has been accepted; hand it to a new request handler on its own thread
                    // so this thread can go on accepting further connections
                    RequestHandler requestReceiver = (RequestHandler)requestHandlerType.InvokeMember("", BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance, null, null, new object[] { Name, tcpClient });
                    // The handler type needs a public constructor taking (string name, TcpClient
                    // client). The new thread owns the client from here on.
                    // A failing request is traced and its connection closed; it must not end the
                    // process.
                    TcpClient client = tcpClient;
                    // Any exception is caught inside the thread body, because an unhandled
                    // exception on a thread ends the process.
                    Thread newRequestHandlingThread = new Thread(delegate()
                    {
                        try { requestReceiver.HandleRequest(); }
                        catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); client.Close(); }
                    });
                    // A background thread does not keep the process alive, so requests still in
                    // progress are cut off when the process exits.
                    newRequestHandlingThread.IsBackground = true;
                    newRequestHandlingThread.Start();
                }

                // This catches a Stop that arrives while a connection is being handed off, so the
                // loop ends without blocking on another accept.
                if (!mRunning) break;
            }
        }

        /// <summary>
        /// Stop listening for requests.
        /// </summary>
        public void Stop()
        {
            // The listener is null until Start has created it, so a Stop that comes earlier does
            // nothing and leaves the flag unchanged.
            if (mListener != null)
            {
                lock (this)
                {
                    if (mRunning)
                    {
                        mRunning = false;
                        // The flag is cleared before the socket stops, inside the lock, so the
                        // accept loop already sees it as false when the Interrupted error arrives.
                        mListener.Stop();
                    }
                }
            }
        }
    }
}
