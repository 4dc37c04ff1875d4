using System;

namespace ExtLink
{
    /// External Link Interface Class - module that processes message requests and responses following the External Link protocol
    public class ExternalLinkInterface
    {
        #region Fields

        protected ExternalLinkCommsMode _communicationMode = ExternalLinkCommsMode.Synchronous;
        private ExternalLinkWorker _externalLink = new ExternalLinkWorker();

        #endregion Fields

        #region Constructors and Destructors

        /// 
        /// Default constructor for ExternalLinkInterface
        /// 
        public ExternalLinkInterface()
        {
        }

        #endregion Constructors and Destructors

        #region Properties

        /// 
        /// Property that gets a value indicating if the worker is running
        /// 
        public bool IsRunning
        {
            get
            {
                return _externalLink.IsRunning;
            }
        }

        /// 
        /// Property that gets a value indicating if the worker is connected
        /// 
        public bool IsConnected
        {
            get
            {
                return _externalLink.IsConnected;
            }
        }

        /// 
        /// Property that gets or sets the interface listen IP address
        /// 
        public System.Net.IPAddress ListenIP
        {
            get
            {
                return _externalLink.ListenIP;
            }

            set
            {
                _externalLink.ListenIP = value;
            }
        }

        /// 
        /// Property that gets or sets the interface listen Port
        /// 
        public int ListenPort
        {
            get
            {
                return _externalLink.ListenPort;
            }

            set
            {
                _externalLink.ListenPort = value;
            }
        }

        /// 
        /// Property that gets or sets the interface communication timeout
        /// 
        public TimeSpan CommunicationTimeout
        {
            get
            {
                return _externalLink.CommunicationTimeout;
            }

            set
            {
                _externalLink.CommunicationTimeout = value;
            }
        }

        /// 
        /// Property that gets or sets the interface response wait timeout
        /// 
        public TimeSpan ResponseWaitTimeout
        {
            get
            {
                return _externalLink.ResponseWaitTimeout;
            }

            set
            {
                _externalLink.ResponseWaitTimeout = value;
            }
        }

        /// 
        /// Property that gets or sets the interface send message retry count
        /// 
        public int MessageSendRetryCount
        {
            get
            {
                return _externalLink.MessageSendRetryCount;
            }

            set
            {
                _externalLink.MessageSendRetryCount = value;
            }
        }

        /// 
        /// Property that gets or sets the interface log file path
        /// 
        public string LogFilePath
        {
            get
            {
                return _externalLink.LogFilePath;
            }

            set
            {
                _externalLink.LogFilePath = value;
            }
        }
        #endregion Properties

        #region Methods

        /// 
        /// Method that starts the external link worker
        /// 
        /// 
        /// Thrown if error occurs starting external link worker
        /// 
        public void InitializeInterface()
        {
            try
            {
                _externalLink.StartWorker(1000);
            }
            catch
            {
                throw new Exception("Error starting External Link Process");  
            }
        }

        /// 
        /// Method that stops the external link worker
        /// 
        /// 
        /// Thrown if error occurs stopping external link worker
        /// 
        public void FinalizeInterface()
        {
            _externalLink.StopWorker(1000);
        }

        /// 
        /// Method that transmits an External Link message
        /// 
        /// Message text to send
        /// Message response text received
        public string TransmitMessage(string messageText)
        {
            ExternalLinkMessage inboundMessage = new ExternalLinkMessage();
            
            try
            {
                inboundMessage.ParseMessageText(messageText, false);
            }
            catch 
            {
                throw new Exception("Error parsing message text"); 
            }

            _externalLink.AddOutboundMessage(inboundMessage);
            
            if (!string.IsNullOrEmpty(inboundMessage.ToString()))
            {
                return "";
            }
            else
            {
                return inboundMessage.ResponseMessage.GenerateExternalLinkMessage();
            }
        }

        /// 
        /// Method that blocks until a message response or timeout
        /// 
        /// Message to wait for response
        /// 
        /// Thrown if communication mode is asynch or timeout occurs
        /// 
        internal void SynchronousResponseWait(ExternalLinkMessage externalMessage)
        {
            if (externalMessage == null)
                throw new Exception("Invalid parameter: externalMessage"); 

            if (_communicationMode == ExternalLinkCommsMode.Asynchronous)
            {
                throw new Exception("Method not applicable for asynchronous communication");
            }

            DateTime startTime = DateTime.Now;

            while (externalMessage.ResponseMessage == null)
            {
                if (DateTime.Now - startTime > this._externalLink.ResponseWaitTimeout)
                    throw new Exception("Synchronous response timeout reached");

                System.Threading.Thread.Sleep(100);
            }
        }
        #endregion Methods
    }

    /// External Link Message Class - module that processes the External Link message protocol
    internal class ExternalLinkMessage
    {
        #region Fields

        private readonly string _messageID;
        private int _sendFailCount = 0;

        protected ExternalLinkCommand _command = ExternalLinkCommand.T0000;    //Default command
        protected System.Collections.ArrayList _parameters = new System.Collections.ArrayList(5);   //Message parameters
        protected System.Collections.ArrayList _echoData = new System.Collections.ArrayList(5);   //Echo data
        protected int _seq = 1;          //Message sequence number
        protected ExternalLinkMessage _responseMessage = null;   //Response message

        #endregion Fields

        #region Constructors and Destructors

        /// 
        /// Default constructor for ExternalLinkMessage
        /// 
        internal ExternalLinkMessage()
        {
            _messageID = GenerateUniqueID();
        }
        #endregion Constructors and Destructors

        #region Properties

        /// 
        /// Property that gets or sets the interface send retry count
        /// 
        internal int SendFailCount
        {
            get
            {
                return _sendFailCount;
            }

            set
            {
                _sendFailCount = value;
            }
        }

        /// 
        /// Property that gets or sets the message command
        /// 
        internal ExternalLinkCommand Command
        {
            get
            {
                return _command;
            }

            set
            {
                _command = value;
            }
        }


        /// 
        /// Property that gets or sets the message sequence number
        /// 
        /// 
        /// Thrown when sequence number is out of valid range
        /// 
        internal int SequenceNumber
        {
            get
            {
                return _seq;
            }

            set
            {
                if (value < 0 || value > 9)
                {
                    throw new Exception("Invalid sequence number value"); 
                }
                _seq = value;
            }
        }

        /// 
        /// Property that gets the unique message ID
        /// 
        internal string MessageID
        {
            get
            {
                return _messageID;
            }
        }

        /// 
        /// Property that gets the command type (Request or Response)
        /// 
        internal ExternalLinkCommandType CommandType
        {
            get
            {
                return ExternalLinkSupport.GetExternalLinkCommandType(_command);
            }
        }

        /// 
        /// Property that gets the numeric portion of the ExternalLinkCommand enumeration
        /// 
        internal int CommandID
        {
            get
            {
                return ExternalLinkSupport.GetExternalLinkCommandID(_command);
            }
        }

        /// 
        /// Property that indicates if message is a response that contains an error
        /// 
        internal bool IsErrorResponse
        {
            get
            {
                if (CommandType != ExternalLinkCommandType.Response)
                    return false;

                return (CommandID % 100) != 0;
            }
        }

        /// 
        /// Property that gets or sets the response message
        /// 
        internal ExternalLinkMessage ResponseMessage
        {
            get
            {
                return _responseMessage;
            }

            set
            {
                _responseMessage = value;
            }
        }
        #endregion Properties

        #region Methods

        /// 
        /// Method that generates the external link message byte array
        /// 
        /// External link message byte array
        internal byte[] GenerateExternalLinkMessageBuffer()
        {
            string msg = GenerateExternalLinkMessage();

            byte[] msgChars = System.Text.Encoding.Default.GetBytes(msg);
            
            byte[] msgBuf = new byte[msgChars.Length + 2];

            msgBuf[0] = ExternalLinkSupport.ASCII_STX;  //STX
            for (int i = 0; i < msgChars.Length; i++)
                msgBuf[i + 1] = msgChars[i];
            msgBuf[msgChars.Length + 1] = ExternalLinkSupport.ASCII_ETX;  //ETX

            return msgBuf;
        }

        /// 
        /// Method that generates a string version of the external link message
        /// 
        /// External link message string
        internal string GenerateExternalLinkMessage()
        {
            string msg = ExternalLinkSupport.GetExternalLinkCommandText(Command);

            string delimiter = "";

            msg += "[";
            foreach (string s in _parameters)
            {
                msg += delimiter;
                msg += s;
                delimiter = "|";
            }
            msg += "]";

            delimiter = "";

            foreach (string s in _echoData)
            {
                msg += delimiter;
                msg += s;
                delimiter = "|";
            }

            msg += "~";
            msg += Convert.ToString(SequenceNumber);
            msg += "|";
            msg += ExternalLinkSupport.CalculateChecksum(msg);

            return msg;
        }

        /// 
        /// Method that appends a message parameter
        /// 
        /// Parameter to append to message
        /// Invalid parameter
        internal void AddMessageParameter(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                throw new Exception("Invalid parameter: parameter");            
            }

            _parameters.Add(parameter);
        }

        /// 
        /// Method that parses an external link message
        /// 
        /// Message to parse
        /// Indicates if message is a full message
        /// 
        /// Message parse error occurs
        /// 
        internal void ParseMessageText(string message, bool isFullMessage)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new Exception("Invalid parameter: message");           
            }

            int openBracketIndex = message.IndexOf('[');

            if (openBracketIndex < 0)
            {
                throw new Exception("Invalid External Link message");
            }

            try
            {
                Command = ExternalLinkSupport.GetExternalLinkCommand(message.Substring(0, openBracketIndex));
            }
            catch 
            {
                throw new Exception("Error extracting External Link command");
            }

            int closeBracketIndex = message.LastIndexOf(']');

            if (closeBracketIndex < 0)
            {
                throw new Exception("Invalid External Link message");
            }

            string parseText = message.Substring(openBracketIndex + 1, closeBracketIndex - openBracketIndex - 1);

            int delimIndex = -1;
    
            if(parseText.Length > 0)
            {
                delimIndex = -1;
                string paramString = "";
                while ((delimIndex = parseText.IndexOf("|")) >= 0)
                {
                    if (delimIndex == 0)
                    {
                        _parameters.Add("");
                        parseText = parseText.Remove(0, 1);
                    }
                    else
                    {
                        paramString = parseText.Substring(0, delimIndex);
                        parseText = parseText.Substring(delimIndex + 1, parseText.Length - delimIndex - 1);
                        _parameters.Add(paramString);
                    }
                }
            
                paramString = parseText.Substring(0, parseText.Length);
                _parameters.Add(paramString);
            }
            else
            {
                _parameters.Add("");
            }

            int terminateMarkIndex = isFullMessage ? message.LastIndexOf('~') : message.Length;

            if (terminateMarkIndex < 0)
            {
                throw new Exception("Invalid External Link message");
            }

            string echoText = message.Substring(closeBracketIndex + 1, terminateMarkIndex - closeBracketIndex - 1);

            if(echoText.Length > 0)
            {
                delimIndex = -1;
                string paramString = "";
                while ((delimIndex = echoText.IndexOf("|")) > 0)
                {
                    paramString = echoText.Substring(0, delimIndex);
                    echoText = echoText.Substring(delimIndex + 1, echoText.Length - delimIndex - 1);
                    _echoData.Add(paramString);
                }

                paramString = echoText.Substring(0, echoText.Length);
                _echoData.Add(paramString);
            }

            if (!isFullMessage)
                return;

            delimIndex = message.IndexOf('|', terminateMarkIndex);

            if (delimIndex < 0)
            {
                throw new Exception("Invalid External Link message");
            }

            string sequenceString = message.Substring(terminateMarkIndex + 1, delimIndex - terminateMarkIndex - 1);

            try
            {
                SequenceNumber = Convert.ToInt32(sequenceString);
            }
            catch 
            {
                throw new Exception("Invalid External Link message sequence number");
            }

            string checksumSource = message.Substring(0, delimIndex + 1);
            string checksum = message.Substring(delimIndex + 1, message.Length - delimIndex - 1);

            if (checksum.CompareTo(ExternalLinkSupport.CalculateChecksum(checksumSource)) != 0)
            {
                throw new Exception("Invalid External Link message checksum");
            }
        }

        /// 
        /// Method that determine if a message is a message pair (request and response)
        /// 
        /// Message to determine if message pair
        /// True - message is message pair; False - message is not a message pair
        /// Invalid parameter
        internal bool IsMessagePair(ExternalLinkMessage message)
        {
            if (message == null)
            {
                throw new Exception("Invalid parameter: message");
            }

            if (SequenceNumber != message.SequenceNumber)
                return false;

            if (CommandType == message.CommandType)
                return false;

            return (Math.Max(CommandID, message.CommandID) - Math.Min(CommandID, message.CommandID)) < 100;
        }

        /// 
        /// Method that returns the message parameters as an array of strings
        /// 
        /// Array of string parameters (null if there are no parameters)
        /// Thrown if error occurs converting parameter to string
        internal string[] GetMessageParameters()
        {
            if (_parameters.Count == 0)
                return null;

            string[] messageParameters = new string[_parameters.Count];

            for (int i = 0; i < _parameters.Count; i++)
            {
                string paramString = null;

                try
                {
                    paramString = Convert.ToString(_parameters[i]);
                }
                catch 
                {
                    throw new Exception("Error converter parameter to string"); 
                }

                messageParameters[i] = paramString;
            }

            return messageParameters;
        }

        /// 
        /// Method that generates a unique ID based on date, time, milliseconds and a random number
        /// 
        /// Unique ID string
        protected string GenerateUniqueID()
        {
            //Create Random object seeded with milliseconds
            Random random = new Random(DateTime.Now.Millisecond);
   
            return string.Format("{0}{1:D3}", GenerateTimestamp(DateTime.Now, false), random.Next(1000));
        }

        /// 
        /// Method that generates a timestamp from a DateTime object
        /// 
        /// Source DateTime object
        /// True - only use date elements to generate timestamp; False - use both date and time elements
        /// Formatted timestamp
        protected string GenerateTimestamp(DateTime dateTime, bool dateOnly)
        {
            string timestamp = string.Format("{0}", dateTime.Year);
            timestamp += string.Format("{0:D2}", dateTime.Month);
            timestamp += string.Format("{0:D2}", dateTime.Day);

            if (!dateOnly)
            {
                timestamp += string.Format("{0:D2}", dateTime.Hour);
                timestamp += string.Format("{0:D2}", dateTime.Minute);
                timestamp += string.Format("{0:D2}", dateTime.Second);
                timestamp += string.Format("{0:D3}", dateTime.Millisecond);
            }

            return timestamp;
        }

        #endregion Methods
    }
}
