namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel of contract T to the application server at
    /// net.tcp://{servidor}:{puerto}/.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly System.ServiceModel.ChannelFactory<T> factory;

        public ServiceWrapper(string servidor, string puerto)
        {
            factory = new System.ServiceModel.ChannelFactory<T>(
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
                new System.ServiceModel.EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/"));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
