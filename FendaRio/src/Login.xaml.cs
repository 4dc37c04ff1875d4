using System.Windows;

namespace FendaRio
{
	public partial class Login : Window
	{
		public int m_iUserID = -1;

		public Login()
		{
			InitializeComponent();
		}
				
		private void btn_IP_Click(object sender, RoutedEventArgs e)
		{
			// Check IP Adress Length
			if (txt_IPAddress.Text.Length <= 0 || txt_IPAddress.Text.Length > 128)
			{
				// An address that is empty or longer than 128 characters is rejected without any
				// message.
				return;
			}

			// Check Login Port Length
			int port = 0; //Default Port Number
			// If parsing fails, port stays 0 and the check below reports an error.
			int.TryParse(txt_Port.Text, out port);

			// Check login information whether or not it exceed the max length
			if (txt_Port.Text.Length > 5 || port <= 0)
			{
				MessageBox.Show("Port Error!!!");
			}
			else if (txt_LoginName.Text.Length > 32 || txt_Password.Text.Length > 16)
			{
				MessageBox.Show("User name or password too long");
			}
			else
			{
				Login_Info();

                // Check whether or not it is logged in successfully
                // -1 ( fail )
                if (m_iUserID >= 0)
				{
					this.Close();
				}
			}	
		}

		private void Login_Info()
		{
			CHCNetSDK.NET_DVR_USER_LOGIN_INFO struLogInfo = new CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
			CHCNetSDK.NET_DVR_DEVICEINFO_V40 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V40();
			// The serial-number buffer is sized to the SDK constant before the call, so the native
			// side can fill it.
			DeviceInfo.struDeviceV30.sSerialNumber = new byte[CHCNetSDK.SERIALNO_LEN];

			struLogInfo.sDeviceAddress = txt_IPAddress.Text;
			struLogInfo.sUserName = txt_LoginName.Text;
			struLogInfo.sPassword = txt_Password.Text;

			ushort.TryParse(txt_Port.Text, out struLogInfo.wPort);

			int iResult = CHCNetSDK.NET_DVR_Login_V40(ref struLogInfo, ref DeviceInfo);

            // iResult : -1 (Login fail) , Others (Login success)
            if (iResult >= 0)
            {
                m_iUserID = iResult;
                MessageBox.Show("Login Successful   " + m_iUserID.ToString());
            }
            // Login failed
            else if (iResult < 0)
            {
				// To get error code of login failure
				uint tempErrorCode = CHCNetSDK.NET_DVR_GetLastError();

                // Check lock status
                // Check login except "user or password error"
                // True -> Device lock on, retry with lock time (count down)
                if (tempErrorCode == CHCNetSDK.NET_DVR_PASSWORD_ERROR)
                {
                    // Check Device lock status.  and num the numbers of the retry
                    MessageBox.Show("user name or password error!");
                    // Retry counts and lock times are shown only when the device reports 1 for
                    // lock support.
                    if (1 == DeviceInfo.bySupportLock)
                    {
                        string str = string.Format(@"Left {0} try opportunity", DeviceInfo.byRetryLoginTime);
                        MessageBox.Show(str);
                    }
                }
                else if (CHCNetSDK.NET_DVR_USER_LOCKED == tempErrorCode)
                {
                    if (1 == DeviceInfo.bySupportLock)
                    {
                        string str = string.Format(@"user is locked, the remaining lock time is {0}", DeviceInfo.dwSurplusLockTime);
                        MessageBox.Show(str);
                    }
                }
                else
                {
                    MessageBox.Show("net error or dvr is busy!");
                }
			}
        }
	}
}
