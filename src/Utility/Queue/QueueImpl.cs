namespace CALNELIA.Utility.Queue
{
    /// <summary>A durable RabbitMQ queue by name; BatchSize is how many messages GetList takes at most.</summary>
    public class QueueImpl
    {
        public QueueImpl(string name, int batchSize = 1)
        {
            Name = name;
            BatchSize = batchSize < 1 ? 1 : batchSize;
        }

        public string Name { get; }
        public int BatchSize { get; }
    }

    /// <summary>A message taken by GetList; Delete(DeliverTag) acknowledges it.</summary>
    public class QueueData<T>
    {
        public T Data { get; set; }
        public ulong DeliverTag { get; set; }
    }
}
