using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            EndpointAddress Direccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/");
            ChannelFactory<T> Fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), Direccion);
            Channel = Fabrica.CreateChannel();
        }
    }
}
