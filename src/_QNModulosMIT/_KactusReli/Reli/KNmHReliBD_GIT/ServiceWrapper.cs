using System.ServiceModel;

namespace KactusDiscovery
{
    //Clase ServiceWrapper: canal WCF (net.tcp, con sesion) hacia el servicio pStServicio del servidor pStServidor
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            // pStServidor is host:port. The server must listen with the same unsecured
            // NetTcpBinding, or calls fail.
            ChannelFactory<T> lFabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            this.Channel = lFabrica.CreateChannel();
        }
    }
}
