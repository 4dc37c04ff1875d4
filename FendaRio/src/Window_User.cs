using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// The user window's events, to which the main page listens: a user was updated, sending to
    /// all readers starts, a user is removed.
    /// </summary>
    public class Window_User : Window
    {
        public static event EventHandler Evn_UpdateUser;
        public static event EventHandler Evn_StartSending;
        public static event EventHandler Evn_RemoveUser;
    }
}
