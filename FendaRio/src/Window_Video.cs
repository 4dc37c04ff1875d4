using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// A reader's video window, titled by the reader's name and address; the main page finds an
    /// open one by that title.
    /// </summary>
    public class Window_Video : Window
    {
        public static event EventHandler Evn_CursorNormal;

        public Window_Video()
        {
            Title = Class_References.CurrentReaderName + " - " + Class_References.CurrentIP;
            Width = 640;
            Height = 480;
            Loaded += (sender, e) => Evn_CursorNormal();
        }
    }
}
