using System;
using System.IO;
using System.Messaging;
using System.Text;
using System.Transactions;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Wraps one MessageQueue instance for asynchronous receive or peek, and offers static helpers
    /// that open a fresh queue per send or read call.
    /// </summary>
    internal class MSMQHandler
    {
        internal delegate void MessageReceivedEventHandler(object sender, string msg, string msgLabel);

        internal delegate void MessagePeekedEventHandler(object sender, PeekCompletedEventArgs e);

        internal event MessageReceivedEventHandler MessageReceived;

        internal event MessagePeekedEventHandler MessagePeeked;

        internal enum MessageFormatters
        {
            ActiveXMessageFormatter,
            BinaryMessageFormatter,
            ByteArrayUtf8MessageFormatter,
            XmlMessageFormatter,
        }

        private MessageQueue messageQueue;

        /// <summary>
        /// Throws NullReferenceException after StopReceiving or StopPeeking, because both set
        /// messageQueue to null.
        /// </summary>
        internal string FullQueueName { get { return messageQueue.Path; } }

        #region Constructors

        /// <summary>
        /// Defaults to an XML formatter that only knows string, so bodies of other types will not
        /// deserialize through this instance.
        /// </summary>
        internal MSMQHandler(string fullQueueName)
        {
            // Create the message queue's instance
            // and then initialize its properties.
            messageQueue = new MessageQueue()
            {
                Path = fullQueueName,
                Formatter = GetMessageFormatter(MessageFormatters.XmlMessageFormatter)
            };
        }

        internal MSMQHandler(string fullQueueName, MessageFormatters messageFormatter)
        {
            // Create the message queue's instance
            // and then initialize its properties.
            messageQueue = new MessageQueue()
            {
                Path = fullQueueName,
                Formatter = GetMessageFormatter(messageFormatter)
            };
        }

        internal MSMQHandler(string fullQueueName, IMessageFormatter messageFormatter)
        {
            // Create the message queue's instance
            // and then initialize its properties.
            messageQueue = new MessageQueue()
            {
                Path = fullQueueName,
                Formatter = messageFormatter
            };
        }

        #endregion Constructors

        #region ManageConsumer

        /// <summary>
        /// Begin receiving async messages from MessageQueue
        /// </summary>
        internal void StartReceiving()
        {
            // Attach an event handler for the ReceiveCompleted event.
            messageQueue.ReceiveCompleted += OnReceiveCompleted;

            // Begin the asynchronous receive operation.
            messageQueue.BeginReceive();
        }

        /// <summary>
        /// Disposes the queue, so the instance cannot be restarted; any exception during teardown
        /// is swallowed.
        /// </summary>
        internal void StopReceiving()
        {
            try
            {
                // Disconnect from ReceiveCompleted
                messageQueue.ReceiveCompleted -= OnReceiveCompleted;

                // then dispose the messageQueue 
                messageQueue.Dispose();
                // OnReceiveCompleted checks this null so that a completion arriving after stop is
                // ignored instead of calling BeginReceive on a disposed queue.
                messageQueue = null;
            }
            catch
            {
                // Unable to stop receiving messages from MSMQ
            }
        }

        /// <summary>
        /// Begin peeking async messages from MessageQueue 
        /// </summary>
        internal void StartPeeking()
        {
            // Attach an event handler for the PeekCompleted event.
            messageQueue.PeekCompleted += OnMessageQueue_PeekCompleted;

            // Begin the asynchronous peek operation.
            messageQueue.BeginPeek();
        }

        /// <summary>
        /// Unlike the receive handler, this has no null check on messageQueue, so a peek completing
        /// after StopPeeking hits a null reference.
        /// </summary>
        void OnMessageQueue_PeekCompleted(object sender, PeekCompletedEventArgs e)
        {
            try
            {
                // The peeked message stays on the queue; subscribers get it through e.Message, not
                // from this return value.
                messageQueue.EndPeek(e.AsyncResult);
                // Throws NullReferenceException when nobody has subscribed to MessagePeeked.
                MessagePeeked(sender, e);
            }
            catch
            {
                // Rethrows after the finally has already started the next peek, so the loop
                // continues and the exception reaches the thread pool callback.
                throw;
            }
            finally
            {
                // Re-arming in finally keeps the peek loop alive even when a subscriber throws.
                // Because a peek does not remove the message, the same head message is seen again
                // and again until something receives it.
                messageQueue.BeginPeek();
            }

        }

        internal void StopPeeking()
        {
            try
            {
                // Disconnect from PeekCompleted
                messageQueue.PeekCompleted -= OnMessageQueue_PeekCompleted;

                // then dispose the messageQueue 
                messageQueue.Dispose();
                messageQueue = null;
            }
            catch
            {
                // Unable to stop peeking messages from MSMQ
            }
        }

        /// <summary>
        /// Send MSMQ message to queue, if Transaction.Current exist and is set to Active it will enlist the Transaction
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="messageBody">Body to send to queue</param>
        /// <param name="messageLabel">Message.label to send to queue</param>
        /// <exception cref="Exception"></exception>
        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel)
        {
            bool isTransactional = false;

            // Only an Active ambient transaction counts; an aborted or committed
            // Transaction.Current sends non-transactionally.
            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            // Plain string bodies are XML-serialized here, so the reader must use an XML formatter
            // that knows string to get the text back.
            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, GetMessageFormatter(MessageFormatters.XmlMessageFormatter));
        }

        /// <summary>
        /// Send MSMQ messages, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="messageBody">Body to send to queue</param>
        /// <param name="messageLabel">Message.label to send to queue</param>
        /// <param name="messageFormatter"></param>
        /// <exception cref="Exception"></exception>
        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel, IMessageFormatter messageFormatter)
        {
            bool isTransactional = false;

            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, messageFormatter);
        }
        /// <summary>
        /// Send MSMQ messages, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="messageBody">Body to send to queue</param>
        /// <param name="messageLabel">Message.label to send to queue</param>
        /// <param name="messageFormatter"></param>
        /// <exception cref="Exception"></exception>
        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel, MessageFormatters messageFormatter)
        {
            bool isTransactional = false;

            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, GetMessageFormatter(messageFormatter));
        }
        /// <summary>
        /// Read message from queue, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="timeSpan">Wait for message for timeSpan</param>
        /// <param name="message">Returns null if the message has no body</param>
        /// <exception cref="Exception">If read error occur</exception>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, out string message)
        {
            string label;
            // The label is read but thrown away.
            return ReadMessage(fullQueueName, timeSpan, out message, out label);
        }
        /// <summary>
        /// Read message from queue, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="timeSpan"></param>
        /// <param name="messageBody"></param>
        /// <param name="messageLabel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;

            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            // Returns false only when the received message has no body; a timeout does not return
            // false but throws through ReadNextMSMQMessage.
            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, GetMessageFormatter(MessageFormatters.XmlMessageFormatter), out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Read message from queue, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="timeSpan"></param>
        /// <param name="messageFormatter"></param>
        /// <param name="messageBody"></param>
        /// <param name="messageLabel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, IMessageFormatter messageFormatter, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;

            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, messageFormatter, out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Read message from queue, if Transaction.Current exist and is set to Active it will enlist the Transaction 
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="timeSpan"></param>
        /// <param name="messageFormatter"></param>
        /// <param name="messageBody"></param>
        /// <param name="messageLabel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, MessageFormatters messageFormatter, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;

            if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, GetMessageFormatter(messageFormatter), out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion ManageConsumer

        #region Privates

        /// <summary>
        /// Delegate returns message, label (if any)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="asyncResult"></param>
        private void OnReceiveCompleted(Object source, ReceiveCompletedEventArgs asyncResult)
        {
            // Null means StopReceiving has run; skipping here avoids EndReceive on a disposed
            // queue.
            if (messageQueue != null)
            {
                // Connect to the queue.
                Message m;

                // End the asynchronous receive operation.
                m = messageQueue.EndReceive(asyncResult.AsyncResult);

                try
                {
                    // Sent the foundvalue to subscriber
                    MessageReceived(this, m.Body.ToString(), m.Label);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Restart the asynchronous receive operation.
                    messageQueue.BeginReceive();
                }
            }
        }


        /// <summary>
        /// Send MSMQ message to queue, if Transaction.Current exist and is set to Active it will enlist the Transaction
        /// </summary>
        /// <param name="fullQueueName">FormatName</param>
        /// <param name="messageBody">Body to send to queue</param>
        /// <param name="messageLabel">Message.label to send to queue</param>
        /// <param name="isTransactional">If a transaction is enlisted</param>
        /// <param name="messageFormatter"></param>
        /// <exception cref="Exception"></exception>
        private static void SendMSMQMessage(string fullQueueName, string messageBody, string messageLabel, bool isTransactional, IMessageFormatter messageFormatter)
        {
            try
            {
                // Initialize new queue wiith correct formatter.
                MessageQueue mQueue = new MessageQueue();

                // Initialize message with correct Formatter.
                Message mMsg = new Message(messageBody, messageFormatter);

                // Set the queue path-

                mQueue.Path = fullQueueName;

                // Single makes the send an internal MSMQ transaction, which requires a
                // transactional queue; it is used only when an ambient transaction is active.
                if (isTransactional)
                {
                    // Send the message. We have an active transaction
                    mQueue.Send(mMsg, messageLabel, MessageQueueTransactionType.Single);
                }
                else mQueue.Send(mMsg, messageLabel);
            }
            catch (Exception e)
            {
                // The wrapped message includes the full body and label text, so large or sensitive
                // payloads end up in logs.
                throw new Exception(
                    "Error in MSMQHandler.SendMSMQMessage. FullQueueName: " + fullQueueName + " MessageBody: " + messageBody +
                    " MessageLabel: " + messageLabel + " IsTransactional: " + isTransactional.ToString() +
                    " MessageFormatter: " + messageFormatter.GetType().ToString(), e);
            }
        }

        /// <summary>
        /// Get the next message in the queue (Non-Thread safe!). 
        /// </summary>
        /// <param name="fullQueueName">Formatname</param>
        /// <param name="timeSpan">Wait timeout</param>
        /// <param name="isTransactional">If a transaction is enlisted</param>
        /// <param name="messageFormatter"></param>
        /// <param name="messageBody"></param>
        /// <param name="messageLabel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static bool ReadNextMSMQMessage(string fullQueueName, TimeSpan timeSpan, bool isTransactional, IMessageFormatter messageFormatter, out string messageBody, out string messageLabel)
        {
            // Each call opens a new MessageQueue with no caching, so every read pays the cost of
            // opening the queue.
            Message mMsg;

            try
            {
                // Initialize new queue wiith correct formatter.
                var mq = new MessageQueue
                {
                    Path = fullQueueName,
                    Formatter = messageFormatter,
                };

                if (isTransactional)
                {
                    // Receive the message. We have an active transaction
                    mMsg = mq.Receive(timeSpan, MessageQueueTransactionType.Single);
                }
                else
                {
                    // When no message arrives within timeSpan, MessageQueueException is thrown and
                    // wrapped below; it is not reported as a false return.
                    mMsg = mq.Receive(timeSpan);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

                throw new Exception(string.Format("Error in MSMQHandler.ReadNextMSMQMessage. Failed to read message from queue '{0}'", fullQueueName), e);
            }

            // Reading Body runs the formatter; an XML body that is not a string fails at this
            // point, outside the try.
            if (mMsg.Body != null)
            {
                messageBody = mMsg.Body.ToString();
                // Throws if the message has a body but a null label.
                messageLabel = mMsg.Label.ToString();

                return true;
            }

            messageBody = null;
            messageLabel = null;

            return false;
        }

        /// <summary>
        /// Get correct message formatter for MSMQ with Messages
        /// </summary>
        /// <param name="messageFormatter"></param>
        /// <returns></returns>
        private static IMessageFormatter GetMessageFormatter(MessageFormatters messageFormatter)
        {
            switch (messageFormatter)
            {
                case MessageFormatters.ActiveXMessageFormatter:
                    return new ActiveXMessageFormatter();

                case MessageFormatters.BinaryMessageFormatter:
                    return new BinaryMessageFormatter();

                case MessageFormatters.ByteArrayUtf8MessageFormatter:
                    return new ByteArrayUtf8MessageFormatter();

                case MessageFormatters.XmlMessageFormatter:
                    return new XmlMessageFormatter(new[] { typeof(string) });

                // Values outside the enum fall back to the XML string formatter, the same as the
                // default constructor.
                default:
                    return new XmlMessageFormatter(new[] { typeof(string) });
            }
        }
        #endregion Privates
    }

    /// <summary>
    /// Writes obj.ToString() as raw bytes in the chosen encoding, and Read decodes them in the same
    /// encoding (a byte order mark, when there is one, still decides).
    /// </summary>
    public class ByteArrayMessageFormatter : IMessageFormatter
    {
        private readonly Encoding standardEncoding;

        /// <summary>
        /// Constructor
        /// </summary>
        public ByteArrayMessageFormatter()
        {
            standardEncoding = Encoding.UTF8;
        }

        /// <summary>
        /// Constructor. Sets the encoding.
        /// </summary>
        /// <param name="encoding">Sets the encoding for formatting messages. The standard is UTF8</param>
        public ByteArrayMessageFormatter(Encoding encoding)
        {
            standardEncoding = encoding;
        }

        /// <summary>
        /// Writes an object to a message.
        /// </summary>
        /// <param name="msg">The message</param>
        /// <param name="obj">The object to be added to the message</param>
        public void Write(Message msg, Object obj)
        {
            try
            {
                // A null obj throws here, and the empty catch turns that into a message with no
                // body stream.
                Stream stream = new MemoryStream(standardEncoding.GetBytes(obj.ToString()));
                msg.BodyStream = stream;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the objeckt from the message
        /// </summary>
        /// <param name="msg">The message to be read</param>
        /// <returns></returns>
        public Object Read(Message msg)
        {
            return new StreamReader(msg.BodyStream, standardEncoding).ReadToEnd();
        }

        /// <summary>
        /// Check if an object can be read from the message.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Boolean CanRead(Message msg)
        {
            // Always claims the message is readable, so a body in another format is decoded as
            // text instead of being rejected.
            return true;
        }

        /// <summary>
        /// Clones this instance of the formatter.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new ByteArrayMessageFormatter(standardEncoding);
        }
    }

    public class ByteArrayUtf8MessageFormatter : IMessageFormatter
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public ByteArrayUtf8MessageFormatter()
        {

        }

        /// <summary>
        /// Writes an object to a message.
        /// </summary>
        /// <param name="msg">The message</param>
        /// <param name="obj">The object to be added to the message</param>
        public void Write(Message msg, Object obj)
        {
            try
            {
                // Any failure, such as a null obj, is swallowed and the message is sent without a
                // body.
                Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(obj.ToString()));
                msg.BodyStream = stream;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the objeckt from the message
        /// </summary>
        /// <param name="msg">The message to be read</param>
        /// <returns></returns>
        public Object Read(Message msg)
        {
            return new StreamReader(msg.BodyStream).ReadToEnd();
        }

        /// <summary>
        /// Check if an object can be read from the message.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Boolean CanRead(Message msg)
        {
            return true;
        }

        /// <summary>
        /// Clones this instance of the formatter.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new ByteArrayUtf8MessageFormatter();
        }
    }
}
