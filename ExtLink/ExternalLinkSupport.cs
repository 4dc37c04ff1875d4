using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExtLink
{
	#region External link message queue class

	/// <summary>
	/// This class implements a queue of messages that can be stored awaiting transmission
	/// or processing.  The class maintains a queue, and acquires a lock on the queue to
	/// mediate between multi-threaded read/write accesses.
	/// </summary>
	internal class ExternalLinkMessageQueue
	{
		private object				_mutex = new object();						// mutex for locking
		/// <summary>
		/// Runs 1 through 9 and then wraps back to 1, so a sent message's number is always a single
		/// digit and never 0.
		/// </summary>
		protected int				_nextSequenceNumber = 1;					// 1 thru 9 for sent messages
		protected ArrayList			_messageList = new ArrayList();				// ordered list of messages
		protected int				_maxMessages = 0;							// max messages allowed
		private readonly bool		_isOutbound;								// true if outbound

		//=================================================================================
		// Messages
		//
		// Maximum number of messages to hold
		// This is only used for OutboundMessages queue, and helps prevent the queue
		// from backing up too much, in case there is a problem in transmitting the
		// messages to the third-party software
		//
		// MaximumMessages:		max number of messages that can be stored in the queue.
		//
		// Get:					none
		// Set:					integer (0=no limit)
		//=================================================================================
		internal int MaxMessages
		{
			get { return _maxMessages; }
			set { _maxMessages = value; }
		}

		//=================================================================================
		// Count
		//
		// Retrieves the number of messages in the queue.  Note that getting the count does
		// not acquire the thread-synchronization lock, and therefore the list could change
		// immediately after getting the count.
		//
		// Get:					none
		// Set:					(no set allowed)
		//=================================================================================
		internal int Count
		{
			get { return _messageList.Count; }
		}

		//=================================================================================
		// ExternalLinkMessageQueue
		//
		// Constructor for the thread-synchronized message queue
		//
		// inputs:
		//		isOutbound:		set to true if outbound messages, otherwise false.  The
		//						significance is that outbound messages have a sequence
		//						number applied to them
		//
		// outputs:				none
		//=================================================================================
		internal ExternalLinkMessageQueue(bool isOutbound)
		{
			_isOutbound = isOutbound;
		}
			
		//=================================================================================
		// AddExternalLinkMessage
		//
		// Adds the supplied external link message to the internal queue
		//
		// IF the outbound messages queue has reached its maximum capacity and forceNext
		// is false, then the oldest message is removed before new message is added to queue
		//
		// inputs:
		//		externalLinkMessage:	message to be stored in queue
		//		forceNext:				if true, then message is added to front of queue
		//								if false, then message is added to back of queue
		//
		// outputs:				none
		//=================================================================================
		internal void AddExternalLinkMessage(ExternalLinkMessage message, bool forceNext)
		{
			if (message == null)
				throw new Exception("Invalid parameter: message");

			// The sequence number is taken and advanced under the same lock as the insert, so two
			// concurrent callers never receive the same number.
			lock (_mutex)
			{
				if (_isOutbound)
				{
					// set outgoing message sequence number
					message.SequenceNumber = _nextSequenceNumber;

					// update the next sequence number
					_nextSequenceNumber++;
					// The wrap happens after the increment, so the value handed out after 9 is 1.
					// Example: 8, 9, 1, 2.
					if (_nextSequenceNumber > 9)
						_nextSequenceNumber = 1;
				}
			
				// if this is the outbound messages queue and the maximum capacity
				// is set (non-zero), and the queue has reached the max capacity,
				// then remove the oldest message to make space for the new one
				if ((_maxMessages > 0) && (_messageList.Count > 0))
				{
					try
					{
						// The outer test already ensures the list is not empty, so RemoveAt(0)
						// drops the oldest item that was added at the back.
						if (_messageList.Count > _maxMessages)
							_messageList.RemoveAt(0);
					}
					catch
					{
					}
				}

				// A forced message goes in front of every waiting item, but it keeps the sequence
				// number it was given above. Sequence order and send order can therefore differ.
				if (forceNext)
					_messageList.Insert(0, new ExternalLinkMessageQueueItem(message));
				else
					_messageList.Add(new ExternalLinkMessageQueueItem(message));
			}
		}										
			
		//=================================================================================
		// GetNextMessage
		//
		// Remove the item at the head of the queue and return it as the method value,
		// unless peekOnly is true, then the head message is returned without removing it.
		//
		// inputs:
		//		peekOnly:	set to true to just peek at the head item, and not remove it
		//
		// outputs:
		//		method value:	null if queue empty, otherwise the head message
		//=================================================================================
		internal ExternalLinkMessage GetNextMessage(bool peekOnly)
		{
			// This empty check runs before the lock is taken. If another thread empties the list
			// between this check and the read of index 0, that read throws.
			if (_messageList.Count == 0)
				return null;

			ExternalLinkMessage message = null;
			lock (_mutex)
			{
				// Remove the item from the queue and return it
				// Note:  This is not a copy, it is the actual object
				message = ((ExternalLinkMessageQueueItem)_messageList[0]).Message;
				// With peekOnly set, the same head object stays in the queue, so a later call
				// without peek returns that same instance.
				if (!peekOnly)
				{
					_messageList.RemoveAt(0);
				}
			}

			return message;
		}

		//=================================================================================
		// GetExpiredMessageList
		//
		// Returns the messages in the queue that are older than a supplied age
		// The specific messages returned are stored in a list.
		//
		// If removeMessages is set to true, then the messages are also removed from the
		// queue as they are added to the list.
		//
		//	inputs:
		//		maximumAge:		how old a message has to be to be returned in the list
		//		removeMessages:	true to also remove the messages from the queue
		//
		// outputs:
		//		method value:	list of messages older than the given age (empty if none)
		//
		//=================================================================================
		internal ArrayList GetExpiredMessageList(TimeSpan maximumAge, bool removeMessages)
		{
			ArrayList list = new ArrayList();

			// Get the queue lock
			lock(_mutex)
			{
				// The time is read once, so every item in this pass is measured against the same
				// instant.
				DateTime now = DateTime.Now;

				// check each message
				for(int i=0; i<_messageList.Count; i++)
				{
					ExternalLinkMessageQueueItem item = (ExternalLinkMessageQueueItem)_messageList[i];
					// check the message age
					if ((now - item.TimeStamp) >= maximumAge)
					{
						// add it to the list
						list.Add(item.Message);

						// remove it from the queue if specified to do so
						if (removeMessages)
						{
							// Remove(item) finds and drops the first matching entry. The index is
							// then stepped back so the element that shifts into slot i is checked
							// on the next pass.
							_messageList.Remove(item);

							// decrement the counter so we don't skip over a message
							i--;
						}
					}
				}
			}	// unlock

			return list;
		}

        //=================================================================================
        // GetMessageList
        //
        // same as GetExpiredMessageList() above, but includes all messages
        //=================================================================================
        internal ArrayList GetMessageList()
		{
			ArrayList list = new ArrayList();

			// Get the queue lock
			lock(_mutex)
			{
				foreach(ExternalLinkMessageQueueItem entry in _messageList)
					list.Add(entry.Message);
			}	// unlock

			return list;
		}

		//=================================================================================
		// RemovePairedTransmitMessage
		//
		// Removes a paired message from the queue and updates both messages. prepares for
		// movement to the transaction queue.
		//
		//	inputs:
		//		responseMessage:	message paired to message being removed
		//
		// outputs:
		//		method value:		true if associated message found and removed, otherwise
		//							false
		//=================================================================================
		internal bool RemovePairedTransmitMessage(ExternalLinkMessage responseMessage)
		{
			if (responseMessage == null)
				throw new Exception("Invalid parameter: responseMessage");

			if (responseMessage.CommandType != ExternalLinkCommandType.Response)
				throw new Exception("Response message command type expected");

			// Get the queue lock
			lock(_mutex)
			{
				// Find the auxiliary message matching our message
				foreach (ExternalLinkMessageQueueItem item in _messageList)
				{
					// check for a match
					if (item.Message.IsMessagePair(responseMessage))
					{
						// update the messages with their paired versions
						item.Message.ResponseMessage = responseMessage;

						// remove the incoming message from the queue
						_messageList.Remove(item);

						// return successful match
						return true;
					}
				}
			}	// unlock

			return false;						// no match
		}
	}

	#endregion

	#region External Link Support Utility Class

   //================================================================================
   // External Link Support Utility Class
   //
   // This class exposes some generic utility methods that are available for customers
   // to use in their code
   //================================================================================

	public class ExternalLinkSupport
	{
		internal const byte ASCII_STX = 0x02;	// start of a framed message
		internal const byte ASCII_ETX = 0x03;	// end of a framed message

		//=================================================================================
		// GetExternalLinkCommandType (internal)
		//
		// Returns the external link command type based on the command value
		//
		//	inputs:
		//		command:		command for which to get the command type
		//
		// outputs:
		//		method value:	command type for the given command
		//=================================================================================
		internal static ExternalLinkCommandType GetExternalLinkCommandType(ExternalLinkCommand command)
		{
			int val = Convert.ToInt32(command);
			
			// Codes 10000 to 19999 are transmit commands and 20000 to 29999 are responses. Any
			// other value throws, and every helper below depends on that check.
			if ((val >= 10000) && (val <= 19999))
				return ExternalLinkCommandType.Transmit;
			else if ((val >= 20000) && (val <= 29999))
				return ExternalLinkCommandType.Response;
			else
				throw new Exception("Unsupported External Link command value not supported");
		}

		//=================================================================================
		// GetExternalLinkCommandID (internal)
		//
		// Returns the external link command ID based on the command value
		//
		// If the command type was "1xxxx" then this method would return "xxxx"
		// If the command type was "2xxxx" then this method would return "xxxx"
		//
		//	inputs:
		//		command:		command for which to get the command ID
		//
		// outputs:
		//		method value:	command ID for the given command
		//=================================================================================
		internal static int GetExternalLinkCommandID(ExternalLinkCommand command)
		{
			ExternalLinkCommandType type = GetExternalLinkCommandType(command);
			int val = Convert.ToInt32(command);

			// The ID is the code with its type digit stripped. Example: 10860 gives 860 and 20808
			// gives 808.
			if (type == ExternalLinkCommandType.Transmit)
				return (val - 10000);
			else if (type == ExternalLinkCommandType.Response)
				return (val - 20000);
			else
				throw new Exception("Unsupported External Link command type");
		}

		//=================================================================================
		// CalculateChecksum - STATIC
		//
		// Returns the checksum value of a message for external link messages
		//
		// The message passed into this method should include the preamble, but NOT the
		// full terminator (just the '/')
		//
		//	inputs:
		//		message:		message for which to calculate a checksum
		//
		// outputs:
		//		method value:	last 2 decimal digits of the sum of the character values
		//=================================================================================
		public static string CalculateChecksum(string message)
		{
			// Null or empty input throws instead of producing a checksum.
			if (string.IsNullOrEmpty(message))
				throw new Exception("Invalid parameter: message");

			long count = 0;						// checksum value is a long

			int size = message.Length;			// number of characters
			for(int i=0; i<size; i++)
			{
				// Convert the character into the ASCII numeric value of the character
				byte charVal = Convert.ToByte(message[i]);

				// add the character value to the checksum
				count += charVal;
			}

			// Convert the count to a string to manipulate it
			string val = count.ToString();

			// just in case (don't think it will ever be under 2 characters)
			if (val.Length < 2)
				val.Insert(0, "0");

			// return only the last 2 characters we get
			return val.Substring(val.Length-2, 2);
		}

		//=================================================================================
		// GetExternalLinkCommandText (internal STATIC)
		//
		// Converts the value of the command to the textual equivalent command.
		// For example, if the command enum value was 10860 it will return T0860
		// and if the command enum value was 20808 it will return R0808
		//
		//	inputs:
		//		command:		command to convert to its textual equivalent
		//
		// outputs:
		//		method value:	textual equivalent of command
		//=================================================================================
		internal static string GetExternalLinkCommandText(ExternalLinkCommand command)
		{
			ExternalLinkCommandType type = GetExternalLinkCommandType(command);
			string commandText = "";
			int intVal = Convert.ToInt32(command);

			if (type == ExternalLinkCommandType.Transmit)
			{
				int val = intVal - 10000;
				// Padding adds at most one leading zero, so 860 becomes "T0860" but 5 becomes
				// "T05". IDs of 10000 or more cannot occur, because the range check above limits
				// them to 9999.
				commandText = string.Format("T{0}{1}", val < 1000 ? "0" : "", val);
			}
			else if (type == ExternalLinkCommandType.Response)
			{
				int val = intVal - 20000;
				commandText = string.Format("R{0}{1}", val < 1000 ? "0" : "", val);
			}
			else
			{
				throw new Exception("Unsupported External Link command type");
			}

			return commandText;
		}

		//=================================================================================
		// GetExternalLinkCommand (internal STATIC)
		//
		// Converts a textual command into a enum value command.
		// For example, if the textual command was T860 return 10860,
		// and if the textual command was R808 it will return 20808
		//
		//	inputs:
		//		commandText:	command to convert to its enum equivalent
		//
		// outputs:
		//		method value:	enum equivalent of text command
		//=================================================================================
		internal static ExternalLinkCommand GetExternalLinkCommand(string commandText)
		{
			if (string.IsNullOrEmpty(commandText))
				throw new Exception("Invalid parameter: commandText");

			// Get the first character from the command to determine its type
			char firstChar = commandText[0];
			// The prefix test is case-sensitive, so "t860" is rejected.
			if (firstChar!='T' && firstChar!='R')
			{
				throw new Exception("External Link unknown command prefix");
			}

			// Get the rest of the command as its numeric value
			string rest = commandText.Substring(1, commandText.Length-1);
			foreach(char ch in rest)
			{
				// char.IsNumber also accepts Unicode number characters that Convert.ToInt32 cannot
				// parse. An empty remainder such as "T" passes this loop, and then Convert.ToInt32
				// throws.
				if (!char.IsNumber(ch))
				{
					throw new Exception("Invalid External Link command ID");
				}
			}
			
			int cmdNumber = Convert.ToInt32(rest);
			// "T860" becomes 10860 and "R808" becomes 20808. Leading zeros are accepted, so
			// "T0860" maps to the same value.
			cmdNumber += (firstChar=='T' ? 10000 : 20000);
			try
			{
				// Casting an int to an enum never throws for values that have no name, so this
				// catch is never reached and unknown numbers come back as unnamed enum values.
				return (ExternalLinkCommand)cmdNumber;
			}
			catch
			{
				throw new Exception("External Link command not supported");
			}
		}
			
		//=================================================================================
		// ExternalLinkCommandExpectsResponse (internal STATIC)
		//=================================================================================
		internal static bool ExternalLinkCommandExpectsResponse(ExternalLinkCommand command)
		{
			switch (command)
			{
				// These two link-management commands are the only transmit codes that do not wait
				// for a response.
				case ExternalLinkCommand.T9990:			// external link connection reset
				case ExternalLinkCommand.T9999:			// external link connection
					return false;						// these do not expect a response
				default:
					return true;
			}
		}

		//=================================================================================
		// ExternalLinkCommandIsSystemCommand (internal STATIC)
		//=================================================================================
		internal static bool ExternalLinkCommandIsSystemCommand(ExternalLinkCommand command)
		{
			switch (command)
			{
				case ExternalLinkCommand.T9990:			// external link connection reset
				case ExternalLinkCommand.T9999:			// external link connection
					return true;						// these are system commands
				default:
					return false;
			}
		}
	}

	#endregion

	#region External Link Worker Class
  
	/// <summary>
	/// This class contains the main workhorse component of the External Link.
	/// Its primary responsibility is to listen on a TCP/IP port, wait for a connection from
	/// a remote host, mark the link as connected once a connection has been established,
	/// and then send the messages queued for delivery.
	/// 
	/// If at any time a connection is lost or otherwise disrupted, this class will return
	/// back to the listening phase, and wait for another connection.
	/// 
	/// </summary>
	internal class ExternalLinkWorker : WorkerThread
	{
		protected IPAddress _listenIP = IPAddress.Parse("127.0.0.1");				// the IP address on which to listen
		protected int		_listenPort = 7000;										// the port on which to listen
		protected TimeSpan	_communicationTimeout = new TimeSpan(0,0,20);			// no response timeout
		protected TimeSpan	_responseWaitTimeout = new TimeSpan(0,0,10);			// response wait timeout
		protected int		_messageSendRetryCount = 0;								// no retries
		protected string	_logFilePath = "";										// path to strings log file

		protected bool		_isConnected = false;			// true == we are connected to the remote host

		// Stores the list of messages that need to be sent out
		private ExternalLinkMessageQueue	_outboundMessageQueue = new ExternalLinkMessageQueue(true);
		
		// Stores the list of messages received from the remote host
		private ExternalLinkMessageQueue	_inboundMessageQueue = new ExternalLinkMessageQueue(false);

		// List of messages that were send out, pending responses
		private ExternalLinkMessageQueue	_sentMessageQueue = new ExternalLinkMessageQueue(false);
		
		// List of failed message sends, for retry after a small wait period
		private ExternalLinkMessageQueue	_failMessageQueue = new ExternalLinkMessageQueue(false);

		private string						_inputBuffer = "";				// characters read in from the external link port
		private bool						_remoteDisconnected = false;	// used when remote connection drops

		// Data members that manipulate the IP connection
		private TcpListener					_listener = null;				// listener for incoming link connection


        //=================================================================================
        // ListenIP
        //
        // Server IP address on which we listen. You should not need to set this property
        // because the default value of 127.0.0.1 is used to only listen on the local
        // machine for software based controllers.
        //
        // Get:					IP address being listened on
        // Set:					IP address to listen on [default = 127.0.0.1]
        //
        //=================================================================================
        internal IPAddress ListenIP
		{
			get { return _listenIP; }
			set { _listenIP = value; }
		}

        //=================================================================================
        // ListenPort
        //
        // Server port on which to listen for connections from third-party software.
        //
        // Get:					port number being listened on
        // Set:					port number to listen on [default = 7000]
        //=================================================================================
        internal int ListenPort
		{
			get { return _listenPort; }
			set { _listenPort = value; }
		}

        //=================================================================================
        // CommunicationTimeout
        //
        // How long the remote host has to respond to a message we have sent
        // [default = 20 seconds]
        //=================================================================================
        internal TimeSpan CommunicationTimeout
		{
			get { return _communicationTimeout; }
			set { _communicationTimeout = value; }
		}

        //=================================================================================
        // ResponseWaitTimeout
        //
        // How long the remote client will wait for us to respond to its message
        // [default = 10 seconds]
        //=================================================================================
        internal TimeSpan ResponseWaitTimeout
		{
			get { return _responseWaitTimeout; }
			set { _responseWaitTimeout = value; }
		}

        //=================================================================================
        // MAXIMUM MESSAGE SEND RETRY COUNT 
        //
        // How many times we should attempt to resend a message [default = 0]
        //=================================================================================
        internal int MessageSendRetryCount
		{
			get { return _messageSendRetryCount; }
			set { _messageSendRetryCount = value; }
		}

        //=================================================================================
        // LogFilePath
        //
        // Path to which strings should be written 
        //
        // Get:					path
        // Set:					path
        //=================================================================================
        internal string LogFilePath
		{
			get { return _logFilePath; }
			set { _logFilePath = value; }
		}

		//=================================================================================
		// IsConnected
		//
		// Returns the status of the connection to the remote software
		//
		//	inputs:
		//
		// outputs:
		//		method value:	true if connected, otherwise false
		//
		//=================================================================================
		public bool IsConnected
		{
			get { return _isConnected; }
		}
			
		//=================================================================================
		// Constructor
		//
		// Constructor for the external link worker thread
		//=================================================================================
		internal ExternalLinkWorker()
		{
			// Default failure queue to 100 messages max
			_failMessageQueue.MaxMessages = 100;
		}
		
		//=================================================================================
		// AddOutboundMessage (internal)
		//
		// Used by the External Link software to add a message for delivery to the remote
		// link software
		//
		//	inputs:
		//		message:		message to add to the outbound messages queue
		//
		// outputs:				none
		//=================================================================================
		internal void AddOutboundMessage(ExternalLinkMessage message)
		{
			if (message == null)
				throw new Exception("Invalid parameter: message");

			_outboundMessageQueue.AddExternalLinkMessage(message, false);
		}

		//=================================================================================
		// StartWorker (internal override)
		//
		// Starts one shot our thread and wait for it to initialize
		//
		//	inputs:		
		//		startWait:		length to wait for thread to become ready in milliseconds
		//
		// outputs:				none
		//=================================================================================
		internal override void StartWorker(int startWait)
		{
			// create and start the IP listener
			try
			{
				// Listening only on the loopback address by default means only processes on this
				// machine can connect.
				_listener = new TcpListener(new IPEndPoint(_listenIP, _listenPort));
			}
			catch
			{
				// error creating to listen socket
				try
				{
					// Both failures are swallowed and the method returns without starting the
					// thread. The caller must check IsRunning to find out that start-up failed.
					throw new Exception("Error creating TCP listener");
				}
				catch
				{
					return;
				}
			}
			
			try
			{
				// A backlog of 0 lets the system choose the queue length. Only one accepted socket
				// is ever held at a time.
				_listener.Start(0);
			}
			catch
			{
				// failure to start listener
				try
				{
					throw new Exception("Error starting TCP listener");
				}
				catch
				{
					return;
				}
			}
			
			base.StartWorker(startWait);
		}
		
		//=================================================================================
		// StopWorker (internal override)
		//
		// Overriden method for stopping the worker thread.  We base our call first so that
		// we wait for the thread to exit.  If for some reason it failed to exit, then we
		// continue on to shut down the listener
		//
		// inputs:
		//		waitPeriod:	length to wait for thread to exit in milliseconds
		//
		// outputs:			none
		//=================================================================================
		internal override void StopWorker(int waitPeriod)
		{
			// The listener is stopped whether or not the thread was still alive.
			// Let our master thread class shut the worker down
			if (IsRunning)
				base.StopWorker(waitPeriod);

			// Shut down our TCP listener			
			if (_listener != null)
				_listener.Stop();
		}


		//=================================================================================
		// DoWork
		//
		// This is the main work-horse of the thread.  This thread will listen for a TCP/IP
		// connection on a dedicated port, accept the remote connection after it has
		// been formed, and then send queued outbound messages.
		//
		// This method overrides the base class method for creating the real working
		// code of the thread
		//
		// inputs:				none
		//
		// outputs:				none
		//=================================================================================
		protected override void DoWork()
		{
			// Socket used for the remote connection
			Socket socket = null;

			DateTime lastMessageTime = DateTime.Now;

			while(true)
			{
				bool logUp = false;

				// Connection state comes from Socket.Connected, which only reflects the outcome of
				// the last send or receive. A dropped peer is noticed only after a Send fails.
				while((socket == null) || !socket.Connected)
				{
					// interface is not connected now
					_isConnected = false;

					// if shut down while waiting for connection then return
					if (ShouldStopWorker)
					{
						// This break leaves only the inner wait loop. The outer loop then stops at
						// the next ShouldStopWorker test.
						break;
					}

					// first time through
					if (!logUp)
					{
						// mark flag so next time we are already in log mode
						logUp = true;
					}

					// wait briefly for connection - we are setting the listener to non-blocking
					Thread.Sleep(100);

					// has the remote host connected with us
					if (_listener.Pending())
					{
						try
						{
							// release the dropped connection before accepting the new one
							if (socket != null)
								socket.Close();

							// accept the connection from the remote host
							socket = _listener.AcceptSocket();

							// stop the operation from blocking
							socket.ReceiveTimeout = 1000;
							socket.SendTimeout = 1000;
						}
						catch
						{
						}

						// note: connection status will be updated in the next for loop

						// connected so update message response timer
						if ((socket != null) && socket.Connected)
						{
							lastMessageTime = DateTime.Now;
							_remoteDisconnected = false;
						}
					}
				}

				// update our status
				_isConnected = true;

				// if shut down while waiting for connection then return
				if (ShouldStopWorker)
				{
					break;
				}

                //=================================================================================
                // Send the message at the head of the queue
                //=================================================================================
                byte[] outbuffer = null;
				ExternalLinkMessage message = null;

				// Send the message at the head of the queue - remove it from the queue once sent
				message = _outboundMessageQueue.GetNextMessage(true);			// peek
				// If Send fails, the message stays at the head of the queue and is sent again
				// once the remote host has connected.
				if (message != null)
				{
					// Generate the message to send
					outbuffer = message.GenerateExternalLinkMessageBuffer();

					try
					{
						socket.Send(outbuffer);
						_outboundMessageQueue.GetNextMessage(false);
					}
					catch
					{
					}
				}
				
				// if shut down while waiting for connection then return
				if (ShouldStopWorker)
				{
					break;
				}

				// Wait for 50 milliseconds before checking again
				Thread.Sleep(50);
			}

			// Shutdown runs only while the socket still reports a connection. A socket that has
			// already dropped is left without Close.
			if (socket != null)
			{
				if (socket.Connected)
				{
					// shut down the connection
					socket.Shutdown(SocketShutdown.Both);
					socket.Close(1000);
				}
			}

			// external link connection is shut down
			_isConnected = false;
		}

		//=================================================================================
		// ProcessBufferData
		//
		// Handler for buffer data read from the link; performs no processing
		//
		//	inputs:
		//		byteBuffer:		buffer of characters that we read
		//		size:			number of characters read in
		//
		// outputs:				none
		//=================================================================================
		protected void ProcessBufferData(byte[] byteBuffer, int size)
		{
		}

		//=================================================================================
		// ParseInputBufferData
		//
		// Handler for extracting completed messages from the buffer; performs no processing
		//
		//	inputs:
		//
		// outputs:
		//
		//=================================================================================
		protected void ParseInputBufferData()
		{
		}
	}
	#endregion
}
