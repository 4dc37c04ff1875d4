// Stand-in for Emgu.CV (OpenCV for .NET), only the members FendaRio calls: images load, crop, get
// their rectangles drawn and save through System.Drawing; there is no face detector behind it.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public interface IInputArray
    {
    }

    public class Mat : IInputArray, IDisposable
    {
        internal Bitmap Bitmap;

        public Mat()
        {
        }

        public Mat(Mat mat, Rectangle roi)
        {
            Bitmap = mat.Bitmap.Clone(roi, mat.Bitmap.PixelFormat);
        }

        public void Save(string fileName)
        {
            Bitmap.Save(fileName);
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
        }
    }

    public class Image<TColor, TDepth> : IInputArray, IDisposable
    {
        readonly Bitmap bitmap;

        public Image(string fileName) : this(new Bitmap(fileName))
        {
        }

        Image(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
        {
            return new Image<TOtherColor, TOtherDepth>(new Bitmap(bitmap));
        }

        public void Dispose()
        {
            bitmap.Dispose();
        }
    }

    public static class CvInvoke
    {
        public static Mat Imread(string fileName, ImreadModes loadType)
        {
            return new Mat { Bitmap = new Bitmap(fileName) };
        }

        public static void CvtColor(Mat src, Mat dst, ColorConversion code)
        {
            // Copies the picture unchanged and ignores code, unlike OpenCV's cvtColor, which
            // converts it, for example to grey.
            dst.Bitmap = new Bitmap(src.Bitmap);
        }

        public static void Rectangle(Mat img, Rectangle rect, MCvScalar color, int thickness)
        {
            using (Graphics graphics = Graphics.FromImage(img.Bitmap))
            using (var pen = new Pen(Color.FromArgb((int)color.V2, (int)color.V1, (int)color.V0), thickness))
                graphics.DrawRectangle(pen, rect);
        }
    }

    public class CascadeClassifier
    {
        public CascadeClassifier(string fileName)
        {
        }

        public Rectangle[] DetectMultiScale(IInputArray image, double scaleFactor = 1.1, int minNeighbors = 3)
        {
            // Always gives no rectangles in this stub, unlike Emgu.CV, which searches the image
            // with the loaded cascade.
            return new Rectangle[0];
        }
    }
}

namespace Emgu.CV.Structure
{
    public struct Bgr
    {
    }

    public struct Gray
    {
    }

    public struct MCvScalar
    {
        public double V0, V1, V2;

        public MCvScalar(double v0, double v1, double v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }
    }
}

namespace Emgu.CV.CvEnum
{
    public enum ImreadModes
    {
        Color = 1
    }

    public enum ColorConversion
    {
        Bgr2Gray = 6
    }
}
