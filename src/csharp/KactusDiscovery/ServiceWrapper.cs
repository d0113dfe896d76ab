using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress Direccion = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/");
            ChannelFactory<T> Fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), Direccion);
            Channel = Fabrica.CreateChannel();
        }
    }
}
