using System.ServiceModel;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel of the contract T to the application server over net.tcp.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel made by ChannelFactory, so it can be cast to IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="valueA">host:port of the application server.</param>
        /// <param name="valueB">Name the service listens under.</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding enlace = new NetTcpBinding(SecurityMode.None);
            enlace.MaxReceivedMessageSize = int.MaxValue;
            enlace.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + valueA + "/" + valueB);
            Channel = new ChannelFactory<T>(enlace, direccion).CreateChannel();
        }
    }
}
