/*
 * Delivers an event message to one of four targets, a file, an MSMQ queue, an ActiveMQ destination
 * or a webhook, each through its own static method that takes the target description and returns a
 * RequestStatus. Every method starts with StatusOk true and turns exceptions raised inside its try
 * block into StatusOk false with the exception text as Message, so callers read the outcome from
 * the status object. The file, MSMQ and ActiveMQ paths use the caller's Encoding (the file path
 * hands it to BinaryWriter, the others decode the body bytes to text), while the webhook
 * serializes the body to JSON and sends it as UTF-8.
 */
using System;
using System.Net;
using System.IO;
using Gallerel.WebApi.Helper;
using System.Messaging;
using Newtonsoft.Json;
using Apache.NMS;
using Apache.NMS.Util;
using System.Transactions;
using log4net;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Model.Api.v4.MessageControl;

namespace Gallerel.WebApi.Processes
{
    /// <summary>
    /// All actions needed when a user want to send a message from an Event
    /// </summary>
    class MessageActions
    {
        /// <summary>
        /// Only the ActiveMQ and webhook failures are written to this logger; file and MSMQ
        /// failures appear only in the returned status.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("MessageActions");


        /// <summary>
        /// Path and Filename are joined with Path.Combine: Path out and Filename msg.txt give
        /// out\msg.txt, and a rooted Filename discards Path entirely.
        /// </summary>
        internal static RequestStatus SaveMessageToFile(MessageToFile messageToFile, Encoding encoding)
        {
            var result = new RequestStatus { StatusOk = true };

            try
            {
                string filePath = Path.Combine(messageToFile.Path, messageToFile.Filename);

                //Default create file, no overwrite
                var fileMode = FileMode.CreateNew;

                //if overwrite = true, then overwrite
                if (messageToFile.Overwrite)
                {
                    // Create truncates an existing file; the default CreateNew throws IOException
                    // when the file exists, which ends up as StatusOk false carrying that
                    // exception's message.
                    fileMode = FileMode.Create;
                }

                using (FileStream fs = new FileStream(filePath, fileMode))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs, encoding))
                    {
                        // A byte-array Body is written as-is; the encoding given to BinaryWriter
                        // applies only to string and char writes. The using blocks flush and close
                        // the file before the success message is set.
                        bw.Write(messageToFile.Body);
                    }
                }

                result.Message = "The file is successfully written to " + filePath;
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                result.StatusOk = false;
            }



            return result;
        }


        internal static RequestStatus SendMessageToMSMQ(MessageToMsmq messageToMsmq, Encoding encoding)
        {
            var result = new RequestStatus { StatusOk = true };
            string label = "";
            // A null, empty or whitespace Label becomes an empty string, so the send always gets a
            // non-null label.
            if (!string.IsNullOrWhiteSpace(messageToMsmq.Label))
            {
                label = messageToMsmq.Label;
            }

            //Check if there is a localhost or something similar as host in destination queue, change to LocalHost for .Net to understand...
            var destinationQueue = messageToMsmq.Destination.Trim().Replace("/", @"\");
            // Example: localhost/private$/orders becomes localhost\private$\orders and then
            // .\private$\orders; the test is case-insensitive, so LocalHost matches too, and the
            // first nine characters are replaced by a dot. Destination must be non-null, since
            // this runs before the try block and a null would throw to the caller.
            if (destinationQueue.ToLower().StartsWith("localhost"))
            {
                destinationQueue = @"." + destinationQueue.Substring(("localhost").Length);
            }

            
            try
            {
                //If transactional is on then transfer will also be transactional.
                if (messageToMsmq.Transactional)
                {
                    // Serializable isolation with a 60-second timeout;
                    // TransactionScopeOption.Required joins an ambient transaction if the caller
                    // has one, otherwise it starts a new one.
                    var transOps = new TransactionOptions()
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.Serializable,
                        Timeout = new TimeSpan(0, 0, 60)
                    };

                    using (var ts = new TransactionScope(TransactionScopeOption.Required, transOps, EnterpriseServicesInteropOption.Full))
                    {
                        // The body bytes are decoded with the caller's encoding before being
                        // handed over, so that encoding must match how Body was produced; the same
                        // call is repeated outside any scope for non-transactional sends.
                        MSMQHandler.SendMessage(destinationQueue, encoding.GetString(messageToMsmq.Body), label, MSMQHandler.MessageFormatters.ByteArrayUtf8MessageFormatter); //The message can go to the destination queue
                        // Complete marks the scope as successful; without it, disposing the scope
                        // rolls the transaction back and the send is not committed.
                        ts.Complete();
                    }

                }
                else
                {
                    MSMQHandler.SendMessage(destinationQueue, encoding.GetString(messageToMsmq.Body), label, MSMQHandler.MessageFormatters.ByteArrayUtf8MessageFormatter); //The message can go to the destination queue
                }

                result.Message = "Message successfully sent to MSMQ " + destinationQueue;
            }
            catch (Exception e)
            {
                result.Message = e.Message;
                result.StatusOk = false;
            }


            return result;
        }


        internal static RequestStatus SendMessageToActiveMq(MessageToActiveMq messageToActiveMq, Encoding encoding)
        {
            var result = new RequestStatus { StatusOk = true };


            // A null body is rejected before any connection is opened, returning StatusOk false
            // without contacting the broker or logging.
            if (messageToActiveMq.Body == null)
            {
                result.StatusOk = false;
                result.Message = "Could not send the message to ActiveMQ since there is no body for the Event";
                return result;
            }



            try
            {

                // new Uri throws UriFormatException for a malformed ConnectionString; like every
                // later failure, it is caught, logged and reported in the status.
                Apache.NMS.ActiveMQ.ConnectionFactory factory = new Apache.NMS.ActiveMQ.ConnectionFactory(new Uri(messageToActiveMq.ConnectionString));

                // Credentials are set only when basic authentication is enabled; otherwise the
                // factory connects with its defaults.
                if (messageToActiveMq.EnabledBasicAuthentication)
                {
                    factory.UserName = messageToActiveMq.Username;
                    factory.Password = messageToActiveMq.Password;
                }

                using (var connection = factory.CreateConnection())
                {
                    //10s to connect
                    connection.RequestTimeout = TimeSpan.FromSeconds(10);
                    connection.Start();

                    using (var session = connection.CreateSession())
                    {
                        // SessionUtil resolves the Destination name using DestinationType, giving
                        // the queue or topic object the producer sends to.
                        IDestination destination = SessionUtil.GetDestination(session, messageToActiveMq.Destination, messageToActiveMq.DestinationType);

                        using (var producer = session.CreateProducer(destination))
                        {
                            var message = session.CreateTextMessage(encoding.GetString(messageToActiveMq.Body));

                            if (!string.IsNullOrWhiteSpace(messageToActiveMq.CorrelationId))
                            {
                                message.NMSCorrelationID = messageToActiveMq.CorrelationId;
                            }

                            if (messageToActiveMq.Context != null)
                            {
                                foreach (var ctx in messageToActiveMq.Context)
                                {
                                    // Context entries become string message properties;
                                    // interpolation turns a null value into an empty string
                                    // instead of throwing.
                                    message.Properties.SetString(ctx.Key, $"{ctx.Value}");
                                }
                            }

                            producer.Send(destination, message);
                        }
                    }
                    // Close runs only when everything above succeeded; after an exception, the
                    // using statement still disposes the connection.
                    connection.Close();
                    
                }

                result.Message = "Message successfully sent to ActiveMQ Broker: " + messageToActiveMq.ConnectionString + ", Queue: " + messageToActiveMq.Destination;
            }
            catch (Exception e)
            {
                // The returned message points the caller to the diagnostics log, where the full
                // exception with its stack trace is written.
                result.Message = e.Message + " Please review the diagnostics file for additional information.";
                result.StatusOk = false;
                _log.Error(result.Message, e);

            }

            return result;
        }

        /// <summary>
        /// Posts the event body as JSON to the webhook uri.
        /// </summary>
        internal static async Task<RequestStatus> SendMessageToWebhook(MessageToWebhook messageToWebhook)
        {

            var result = new RequestStatus { StatusOk = true };


            // A null body is rejected before any request is built, returning StatusOk false
            // without a network call.
            if (messageToWebhook.Body == null)
            {
                result.StatusOk = false;
                result.Message = "Could not send the message to Webhook since there is no body for the Event";
                return result;
            }


            try
            {
                // The body is serialized to JSON text, so a string Body arrives quoted and escaped
                // rather than raw.
                string data = JsonConvert.SerializeObject(messageToWebhook.Body); //request data

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(messageToWebhook.Uri);
                request.Method = "POST";
                request.ContentType = "application/json;charset=utf-8"; //important filetype specification

                //Add Custom Headers if exists
                if (messageToWebhook.Context != null)
                {
                    foreach (var ctx in messageToWebhook.Context)
                    {
                        // Each Context entry becomes a request header through the value's
                        // ToString; Headers.Add throws for headers the framework reserves, such as
                        // Content-Type, and that is reported as a failed send.
                        request.Headers.Add(ctx.Key, ctx.Value.ToString());
                    }
                }


                //Build Request
                byte[] requestData = UTF8Encoding.UTF8.GetBytes(data);
                // ContentLength is the UTF-8 byte count, not the character count: a body
                // serialized as "é" is 3 characters but 4 bytes.
                request.ContentLength = requestData.Length;
                // All ContentLength bytes must be written and the stream closed before the
                // response is requested.
                using (Stream requeststream = await request.GetRequestStreamAsync())
                {
                    requeststream.Write(requestData, 0, requestData.Length);
                    requeststream.Close();
                }

                //Send Request
                WebResponse response = await request.GetResponseAsync();
                // Any non-success status makes GetResponseAsync throw WebException; on success the
                // body is read to the end and discarded, and its content never reaches the result.
                Stream stm = response.GetResponseStream();
                using (StreamReader sr = new StreamReader(stm))
                {
                    sr.ReadToEnd();
                    stm.Close();
                }

                {
                    HttpWebResponse httpWebresponse = (HttpWebResponse)response;
                }

                result.Message = "Message successfully sent to Webhook: " + messageToWebhook.Uri;
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                // A WebException from an error status still holds a response; it is closed just
                // above so its connection is released before logging.
                _log.Error("Could not send the message to Webhook. Exception: ", e);
                result.Message = e.Message;
                result.StatusOk = false;


            }




            return result;
        }
    }
}
