using System;
using System.Configuration;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// Gives .NET Remoting proxies for the objects the installer service serves at the
    /// InstallerServiceUrl setting.
    /// </summary>
    public static class RemotingProvider
    {
        private static readonly object s_channelLock = new object();
        private static bool s_channelRegistered;

        /// <summary>
        /// Returns a proxy for the object of type <typeparamref name="T"/>, served under the type's name.
        /// </summary>
        public static T GetProvider<T>()
        {
            lock (s_channelLock)
            {
                if (!s_channelRegistered)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                    s_channelRegistered = true;
                }
            }
            Uri url = new Uri(new Uri(ConfigurationManager.AppSettings["InstallerServiceUrl"]), typeof(T).Name);
            return (T)Activator.GetObject(typeof(T), url.ToString());
        }
    }
}
