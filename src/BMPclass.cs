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
                // A missing or non-image file makes the Bitmap constructor throw an
                // ArgumentException, so that is caught along with IOException.
                bmpImage = new Bitmap(fileName, true);
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.ArgumentException)
            {
                MessageBox.Show(ex.Message +" - Cannot open file");
                return false;
            }
            return true;
        }
    }
}
