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

        /// <param name="pStServidor">host:port of the application server.</param>
        /// <param name="pStServicio">Name the service listens under.</param>
        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            NetTcpBinding enlace = new NetTcpBinding(SecurityMode.None);
            enlace.MaxReceivedMessageSize = int.MaxValue;
            enlace.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio);
            Channel = new ChannelFactory<T>(enlace, direccion).CreateChannel();
        }
    }
}
