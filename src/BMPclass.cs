using System.IO;
using System.Drawing;
using System.Reflection.Emit;
using System.Drawing.Imaging;
using System.Windows;
 
namespace BMPconverter
{
    /// <summary>
    /// Holds one bitmap opened from a file; the constructor is private, so no instance can be made
    /// outside the class itself.
    /// </summary>
    class BMPclass
    {
        bool isLoaded;
        BinaryReader br;
        Bitmap bmpImage;

        private BMPclass()
        {
            isLoaded = false;
        }

        public bool loadBMP(string fileName)
        {
            try
            {
                // Only IOException is caught; any other exception from opening the file propagates
                // to the caller.
                bmpImage = new Bitmap(fileName, true);
            }
            catch (IOException i) 
            {
                MessageBox.Show(i.Message +" - Cannot open file");
                return false;
            }
            return true;
        }
    }
}
