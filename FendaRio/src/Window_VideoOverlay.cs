using System;
using System.IO;

namespace FendaRio
{
    /// <summary>
    /// Puts a captured or chosen picture in TempImg.jpg beside the program, where the main page shows
    /// it and Save Image sends it to the server (T111).
    /// </summary>
    public static class Window_VideoOverlay
    {
        public static event EventHandler Evn_DisplayImg;

        public static void DisplayImage(string imagePath)
        {
            File.Copy(imagePath, AppDomain.CurrentDomain.BaseDirectory + "TempImg.jpg", true);
            Evn_DisplayImg();
        }
    }
}
