namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel of contract T to the application server at
    /// net.tcp://{valueA}:{valueB}/ (host name and port).
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly System.ServiceModel.ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new System.ServiceModel.ChannelFactory<T>(
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
                new System.ServiceModel.EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/"));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
