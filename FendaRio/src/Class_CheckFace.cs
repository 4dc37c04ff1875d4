/*
 * Decides whether a picture holds a face and records a size score for it in Class_References. It
 * uses the same cascade file and detection settings as the capture code.
 * CheckImageForFaceRecognition does the work, and its results are read back through
 * Class_References.ImageQuality and ImageDetected rather than returned.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System.Data.OleDb;
using System;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace FendaRio
{
    internal class Class_CheckFace
    {
        public static void CheckImageSize(string imagePath)
        {
            // Load the image
            var image = new Image<Bgr, byte>(imagePath);

            // Define the acceptable image size
            int minWidth = 100;
            int minHeight = 100;
        }

        public static void CheckImageForFaceRecognition(string imagePath)
        {
            try
            {
                // Load the image
                using (var image = new Image<Bgr, byte>(imagePath))
                using (var gray = image.Convert<Gray, byte>())  // Convert to grayscale
                {
                    // Load the Haar Cascade classifier for face detection
                    var cascadeClassifier = new CascadeClassifier("data\\haarcascade_frontalface_default.xml");

                    // Detect faces in the image
                    var faces = cascadeClassifier.DetectMultiScale(
                        gray,
                        scaleFactor: 1.1,
                        minNeighbors: 10
                    );
                    if (faces.Length > 0)
                    {
                        foreach (var face in faces)
                        {
                            // ImageQuality is the mean of the face's width and height, cut to an
                            // integer: a 121 by 100 face gives 110. When several faces are found,
                            // the last one in the array sets the value.
                            double width = face.Width;
                            double height = face.Height;

                            Console.WriteLine("W" + (int)((width + height) / 2));
                            Class_References.ImageQuality = (int)((width + height) / 2);
                        }
                        Class_References.ImageDetected = 1;
                    }
                    else
                    {
                        Class_References.ImageQuality = 0;
                        Class_References.ImageDetected = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ImageQuality is reset here; ImageDetected keeps whatever value it had
                // before the failure.
                Class_References.ImageQuality = 0;
                Console.WriteLine("Error\n" + ex.Message);
            }
        }
    }

}
