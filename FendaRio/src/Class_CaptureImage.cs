/*
 * Takes a still JPEG from a network device through the CHCNetSDK2 wrappers, then finds faces in
 * that picture with an Emgu CV Haar cascade. JPEG_Capture names the file after the current time
 * and saves the snapshot. Only when the capture succeeds does it store the file's path in the
 * static ImageTocheck. FaceCaptureFromImg reads that path, so it must run after a successful
 * capture. All state is static and shared by every caller: the last SDK error sits in iLastErr and
 * str, and the capture stamp sits in CapDT. Login is a separate toggle that opens or closes an SDK
 * session held in m_lUserID.
 */
namespace FendaRio
{
    using Emgu.CV;
    using Emgu.CV.CvEnum;
    using Emgu.CV.Structure;
    using Microsoft.Win32;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Data.OleDb;

    public class Class_CaptureImage
    {
        /// <summary>
        /// Login refuses to log out while this live-view handle is zero or more; -1 means no live
        /// view is running.
        /// </summary>
        private int m_lRealHandle = -1;
        public static uint iLastErr = 0;
        /// <summary>
        /// SDK session id used by Login: a negative value means logged out, so Login treats it as a
        /// request to log in, and any other value as a request to log out.
        /// </summary>
        public static int m_lUserID;
        public static String str;
        public static string CapDT;
        public static string ImageTocheck;
        /// <summary>
        /// Each failure stores the SDK error code in iLastErr and a message in str, prints the
        /// message and returns without changing anything else.
        /// </summary>
        private void Login()
        {
            if (m_lUserID < 0)
            {
                string DVRIPAddress = Class_References.CurrentIP; // Device IP
                Int16 DVRPortNumber = 8000;//port
                string DVRUserName = "admin"; //Username of device
                string DVRPassword = Class_References.DevicePW; //Password for device

                CHCNetSDK2.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK2.NET_DVR_DEVICEINFO_V30();
                //Login Operation
                m_lUserID = CHCNetSDK2.NET_DVR_Login_V30(DVRIPAddress, DVRPortNumber, DVRUserName, DVRPassword, ref DeviceInfo);
                // NET_DVR_Login_V30 returns a negative id on failure, and m_lUserID keeps that
                // negative value, so the next call tries to log in again.
                if (m_lUserID < 0)
                {
                    iLastErr = CHCNetSDK2.NET_DVR_GetLastError();
                    str = "NET_DVR_Login_V30 failed, error code= " + iLastErr; //Failed to login
                    System.Console.WriteLine(str);
                    return;
                }
                else
                {
                    //Login successfully
                    System.Console.WriteLine("Under Login " + m_lUserID);
                }
            }
            else
            {
                //Logout button to log out, you first need to stop the preview
                if (m_lRealHandle >= 0)
                {
                    System.Console.WriteLine("Please stop live view firstly");
                    return;
                }
                if (!CHCNetSDK2.NET_DVR_Logout(m_lUserID))
                {
                    iLastErr = CHCNetSDK2.NET_DVR_GetLastError();
                    str = "NET_DVR_Logout failed, error code= " + iLastErr;
                    System.Console.WriteLine(str);
                    return;
                }
                // Resetting to -1 makes the next Login call log in again.
                m_lUserID = -1;
                System.Console.WriteLine("Under Login- Logout " + m_lUserID);
            }
            return;
        }
        public static void JPEG_Capture()
        {
            string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string strSceneImagePath;
            string DY = DateTime.Now.ToString("yy");
            string DM = DateTime.Now.ToString("MM");
            string DD = DateTime.Now.ToString("dd");
            string Hh = DateTime.Now.ToString("HH");
            string Mn = DateTime.Now.ToString("mm");
            string Ss = DateTime.Now.ToString("ss");

            // Two digits each for year, month, day, hour, minute and second give a twelve-digit
            // yyMMddHHmmss stamp, so two captures within the same second produce the same file
            // name.
            CapDT = DY + DM + DD + Hh + Mn + Ss;
            System.Console.WriteLine(CapDT);

            strSceneImagePath = "c:\\Seltalor3\\ImageCapture\\img_" + CapDT + ".jpg";
            int isnew = 1;
            CHCNetSDK2.NET_DVR_JPEGPARA strPicPara = new CHCNetSDK2.NET_DVR_JPEGPARA();
            strPicPara.wPicQuality = 0;
            strPicPara.wPicSize = 255;
                // The capture uses the session in Class_References.m_UserID, not this class's
                // m_lUserID, so that session must already be open.
                if (!CHCNetSDK2.NET_DVR_CaptureJPEGPicture(Class_References.m_UserID, isnew, ref strPicPara, strSceneImagePath))
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    str = "NET_DVR_CaptureJPEGPicture failed, error code= " + iLastErr;
                    Console.WriteLine("Capture Error - " + str);
                    return;
                }
                else
                {
                    // Only a successful capture updates ImageTocheck. After a failure it still
                    // names the previous picture, and before the first success it is null.
                    ImageTocheck = strSceneImagePath;
                    str = "Successful to capture the JPEG file and the saved file is " + strSceneImagePath;
                    Console.WriteLine("Capture Success - " + str);
                    return;
                }
        }

        public static void FaceCaptureFromImg()
        {
            // The picture is read as three-channel BGR colour. Rectangles are drawn on this colour
            // image, while detection runs on the grey copy made below.
            Mat image = CvInvoke.Imread(ImageTocheck, ImreadModes.Color);

            // Load the face detection model
            string haarCascadePath = "data\\haarcascade_frontalface_default.xml";
            CascadeClassifier faceCascade = new CascadeClassifier(haarCascadePath);

            Mat grayImage = new Mat();
            // scaleFactor 1.1 rescans the picture at sizes about 10% apart. minNeighbors 10 keeps
            // a face only where at least ten overlapping detections agree, which discards weaker
            // hits.
            CvInvoke.CvtColor(image, grayImage, ColorConversion.Bgr2Gray);

            // Detect faces in the image
            Rectangle[] faces = faceCascade.DetectMultiScale(
                grayImage,
                scaleFactor: 1.1,
                minNeighbors: 10
            );

            int faceIndex = 0;

            // Draw rectangles around detected faces
            foreach (var face in faces)
            {
                // The rectangle is drawn on the same image before the crop is taken, so each saved
                // face carries part of the green border along its edges.
                CvInvoke.Rectangle(image, face, new MCvScalar(0, 255, 0), 4); // Green color, 4px thickness

                // Crop each detected face and save it as a separate image
                Mat faceImage = new Mat(image, face);
                // Crops are numbered from 1 on every call (1.jpg, 2.jpg, ...). Each run therefore
                // writes over an earlier run's crops with the same numbers and leaves any
                // higher-numbered files in place.
                string faceImagePath = $"C:\\Seltalor3\\Photo\\{faceIndex + 1}.jpg";
                faceImage.Save(faceImagePath);

                faceIndex++;
            }

            // Save the image with detected faces
            string outputImagePath = "C:\\Users\\Admin\\Pictures\\Camera Roll\\newpic.jpg";
            // The whole annotated picture goes to one fixed path and is replaced on every call,
            // even when no face was found.
            image.Save(outputImagePath);

            Console.WriteLine("Face detection complete. Check the output files.");
        }
    }
}
