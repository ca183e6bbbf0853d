/*
 * Holds the connection label and message strings for data binding, and raises a change
 * notification only when a value actually changes. Connect clears Status and ServerMessage, then
 * sets ConnectionContent to "Connected". Disconnect only sets ConnectionContent back to
 * "Disconnected" and leaves the messages and status as they are. ConnectionContent starts as
 * "Disconnected" without raising a notification.
 */
using System.Windows;
using GalvoTro.WPF.Core;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

namespace ServiceSoftware.Communication
{
    public class CommunicationModel : NotifierBase, ICommunicationModel
    {
        #region Members
        private const string DISCONNECTED = "Disconnected";
        private const string CONNECTED = "Connected";

        private string _status;
        private string _serverMessage;
        private string _clientMessage;
        #endregion

        #region Public Properties

        public string Status
        {
            get => _status;
            set
            {
	            // Each setter compares by string value and returns early, so assigning the same
	            // text raises nothing; the other setters here follow the same pattern.
	            if (_status == value)
		            return;

                _status = value;
                Notify(nameof(Status));
            }
        }

        public string ServerMessage
        {
            get => _serverMessage;
            set
            {
                if (_serverMessage == value)
                    return;

                _serverMessage = value;
                Notify(nameof(ServerMessage));
            }
        }

        public string ClientMessage
        {
            get => _clientMessage;
            set
            {
                if (_clientMessage == value)
                    return;

                _clientMessage = value;
                Notify(nameof(ClientMessage));
            }
        }

        private string _connectionContent = DISCONNECTED;

        public string ConnectionContent
        {
            get => _connectionContent;
            set
            {
                if (_connectionContent == value)
                    return;

                _connectionContent = value;
                Notify(nameof(ConnectionContent));
            }
        }
        #endregion

        #region Public Methods
        public void Connect()
        {
            // The old status and server message are cleared before the label turns to "Connected",
            // so they are empty when the new state is shown.
            Status = string.Empty;
            ServerMessage = string.Empty;
            ConnectionContent = CONNECTED;
        }

        public void Disconnect()
        {
            ConnectionContent = DISCONNECTED;
        }
        #endregion
    }
}
