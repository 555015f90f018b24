using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Keeps PlatinumView to one running instance. The first instance owns a named event and serves an
    /// InstanceProxy over an IPC channel; a later instance writes its command-line arguments into that
    /// proxy, sets the event, and the first instance's callback receives the arguments.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        /// <summary>
        /// Returns true in the first instance (the callback is then raised for every later start), false
        /// in a later instance (its arguments have been handed to the first one).
        /// </summary>
        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback)
        {
            string eventName = Environment.MachineName + "-" + name;
            EventWaitHandle eventWaitHandle = null;
            InstanceProxy.IsFirstInstance = false;
            InstanceProxy.CommandLineArgs = Environment.GetCommandLineArgs();

            try
            {
                eventWaitHandle = EventWaitHandle.OpenExisting(eventName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                InstanceProxy.IsFirstInstance = true;
            }

            if (InstanceProxy.IsFirstInstance)
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, waitOrTimerCallback, callback, Timeout.Infinite, false);
                registerRemoteType(name);
            }
            else
            {
                updateRemoteObject(name);
                eventWaitHandle.Set();
                eventWaitHandle.Close();
            }
            return InstanceProxy.IsFirstInstance;
        }

        private static string channelName(string uri)
        {
            return Environment.MachineName + uri;
        }

        /// <summary>
        /// First instance: serve the proxy the later instances write into
        /// </summary>
        private static void registerRemoteType(string uri)
        {
            IpcServerChannel serverChannel = new IpcServerChannel(channelName(uri));
            ChannelServices.RegisterChannel(serverChannel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceProxy), uri, WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Later instance: hand its arguments to the first instance's proxy
        /// </summary>
        private static void updateRemoteObject(string uri)
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, false);
            InstanceProxy proxy = (InstanceProxy)Activator.GetObject(typeof(InstanceProxy), "ipc://" + channelName(uri) + "/" + uri);
            proxy.SetCommandLineArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs);
            ChannelServices.UnregisterChannel(clientChannel);
        }

        private static void waitOrTimerCallback(object state, bool timedOut)
        {
            EventHandler<InstanceCallbackEventArgs> callback = (EventHandler<InstanceCallbackEventArgs>)state;
            callback(state, new InstanceCallbackEventArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs));
        }
    }
}
