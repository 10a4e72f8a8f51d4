/*
 * Wraps one RabbitMQ connection and channel, opened in the constructor and shared by every call
 * until Dispose closes them. Each operation first declares its durable queue, so the queue exists
 * before use. Messages travel as UTF-8 JSON. Consumers started by Subscription are recorded by
 * consumer tag, so CancelSub and Status can see them. GetList pulls batches whose delivery tags
 * must later be passed to Delete on this same instance to acknowledge them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace CALNELIA.Utility.Queue
{
    /// <summary>
    /// One RabbitMQ connection and channel (settings RabbitMQ.Host/Port/User/Password/VirtualHost).
    /// Messages are JSON (Newtonsoft) on durable queues of the QueueImpl's name.
    /// </summary>
    public class QueueHelper : IDisposable
    {
        private readonly IConnection _connection;
        private readonly IModel _channel;
        /// <summary>
        /// Maps each active consumer tag to its queue name; Subscription fills it, CancelSub
        /// empties it and Status reads it.
        /// </summary>
        private readonly Dictionary<string, string> _consumers = new Dictionary<string, string>();

        public QueueHelper()
        {
            // Automatic recovery lets the client reopen the connection, channel and consumers
            // after a network failure.
            var factory = new ConnectionFactory
            {
                HostName = ConfigHelper.RabbitMQHost,
                Port = ConfigHelper.RabbitMQPort,
                UserName = ConfigHelper.RabbitMQUser,
                Password = ConfigHelper.RabbitMQPassword,
                VirtualHost = ConfigHelper.RabbitMQVirtualHost,
                AutomaticRecoveryEnabled = true
            };
            _connection = factory.CreateConnection("CALNELIA.Web");
            _channel = _connection.CreateModel();
        }

        private string Declare(QueueImpl queue)
        {
            // Redeclaring with the same flags is idempotent; an existing queue with different
            // flags makes the broker close the channel with an error.
            _channel.QueueDeclare(queue.Name, durable: true, exclusive: false, autoDelete: false, arguments: null);
            return queue.Name;
        }

        public void Publish(QueueImpl queue, object message)
        {
            var name = Declare(queue);
            var properties = _channel.CreateBasicProperties();
            // Persistent messages on a durable queue survive a broker restart.
            properties.Persistent = true;
            properties.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            // The empty exchange name is the default exchange, which routes by queue name.
            _channel.BasicPublish("", name, properties, body);
        }

        /// <summary>
        /// Calls callback(json, deliveryTag) for every message; the message is acknowledged when the
        /// callback returns true and stays unacknowledged (redelivered on reconnect) otherwise.
        /// </summary>
        public void Subscription(QueueImpl queue, Func<string, ulong, bool> callback, out string consumerTag)
        {
            var name = Declare(queue);
            var consumer = new EventingBasicConsumer(_channel);
            consumer.Received += (sender, args) =>
            {
                var ok = false;
                // An exception from the callback counts as false, so it cannot break the
                // consumer's event handling and the message stays unacknowledged.
                try
                {
                    ok = callback(Encoding.UTF8.GetString(args.Body.ToArray()), args.DeliveryTag);
                }
                catch (System.Exception)
                {
                    ok = false;
                }
                if (ok) _channel.BasicAck(args.DeliveryTag, false);
            };
            // autoAck is false, so the broker waits for the BasicAck above; the returned server
            // tag is what CancelSub needs.
            consumerTag = _channel.BasicConsume(name, false, consumer);
            _consumers[consumerTag] = name;
        }

        public void CancelSub(QueueImpl queue, string consumerTag)
        {
            // An empty or unknown tag is ignored, so a second CancelSub for the same tag does
            // nothing.
            if (string.IsNullOrEmpty(consumerTag) || !_consumers.ContainsKey(consumerTag)) return;
            // On a closed channel the consumer is already gone at the broker, so only the local
            // record is removed.
            if (_channel.IsOpen) _channel.BasicCancel(consumerTag);
            _consumers.Remove(consumerTag);
        }

        /// <summary>Takes up to queue.BatchSize messages without acknowledging them; Delete acknowledges one.</summary>
        public IList<QueueData<T>> GetList<T>(QueueImpl queue)
        {
            var name = Declare(queue);
            var list = new List<QueueData<T>>();
            while (list.Count < queue.BatchSize)
            {
                // Each pulled message stays unacknowledged until Delete. An empty queue returns
                // null and ends the batch early: with BatchSize 5 and 2 messages waiting, the list
                // holds 2.
                var result = _channel.BasicGet(name, false);
                if (result == null) break;
                var json = Encoding.UTF8.GetString(result.Body.ToArray());
                list.Add(new QueueData<T> { Data = JsonConvert.DeserializeObject<T>(json), DeliverTag = result.DeliveryTag });
            }
            return list;
        }

        public void Delete(ulong deliverTag)
        {
            // Delivery tags are valid only on the channel that delivered them, which is why this
            // uses the same _channel as GetList.
            _channel.BasicAck(deliverTag, false);
        }

        public object Status()
        {
            return new
            {
                IsOpen = _connection.IsOpen && _channel.IsOpen,
                Host = ConfigHelper.RabbitMQHost,
                Port = ConfigHelper.RabbitMQPort,
                Queues = _consumers.Values.Distinct().ToList(),
                Consumers = _consumers.Count,
                CloseReason = _connection.CloseReason?.ReplyText
            };
        }

        public void Dispose()
        {
            try
            {
                // Only open objects are closed, and the finally block disposes both even when a
                // Close throws.
                if (_channel.IsOpen) _channel.Close();
                if (_connection.IsOpen) _connection.Close();
            }
            finally
            {
                _channel.Dispose();
                _connection.Dispose();
            }
        }
    }
}
