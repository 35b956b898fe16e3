/*
 * Lets the user pick a BMP file, then shows it, saves a processed copy next to it and writes a C
 * source file that holds its pixels as a constant array. The whole path runs in button_Click. The
 * image is flipped vertically and cloned to 24-bit RGB, a WPF BitmapSource built from the clone is
 * shown in ImageBMP, an optional pass turns the clone gray, and the clone is saved as
 * "<name>F.bmp". The array in "<name>T.c" starts with width and height, then has one entry per
 * pixel, per two pixels or per run, as the window's check boxes choose. Any exception on that path
 * ends it with a message box.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection.Emit;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Windows;

namespace BMPconverter
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the loaded image only until its 24-bit clone is made; it is disposed right after,
        /// so nothing later may use it.
        /// </summary>
        private Bitmap bmp;
        /// <summary>
        /// Path picked in the last dialog; both output names and the array name are derived from
        /// it.
        /// </summary>
        private String fileName;
        /// <summary>
        /// C identifier for the generated array, derived anew on each click.
        /// </summary>
        private String arrayName;

        public MainWindow()
        {
            InitializeComponent();
            // The window itself becomes the binding source for its XAML.
            DataContext = this;
        }

        /// <summary>
        /// Runs the whole conversion for one file, and the order matters. The BitmapSource is built
        /// from the clone before the gray pass. The saved BMP and the C array both read the clone
        /// after that pass. The clone is disposed only after the C file is closed.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            int i, j;

            // Only .bmp files are listed; ShowDialog returns a nullable bool, so "== true" treats
            // both false and null as no selection.
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "BMP files (*.bmp)|*.bmp";
            if(openFile.ShowDialog() == true)
            {
                fileName = openFile.FileName;
                SelectedFile.Content = fileName;
                try
                {
                    bmp = new Bitmap(fileName, true);
                    //rota³em obraz, bo tablica nie odpowiada ³adnie oryginalnemu obrazowi
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                    /*przechodzenie do formatu 24 bit itd coœ tam potrzebne do wyœwietlenia
                    te¿ skopiowa³em (tak potem myœlê) */
                    Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    // Format24bppRgb gives three bytes per pixel, stored in memory as blue, green,
                    // red, which is why the BitmapSource below is created as Bgr24.
                    Bitmap bitmap = bmp.Clone(rect, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    bmp.Dispose();
                    // Stride is a row's byte count padded to a multiple of 4, e.g. width 5 gives
                    // 15 bytes of pixels and a stride of 16, so the buffer size passed on is
                    // Stride * Height, not Width * 3 * Height.
                    System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
                    // 96 dpi in both directions; Bgr24 needs no palette, hence null.
                    System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(bitmapData.Width, bitmapData.Height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null, bitmapData.Scan0,
                            bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
                    // The bits must be unlocked before GetPixel, SetPixel and Save touch this
                    // bitmap, since those calls fail on a locked bitmap.
                    bitmap.UnlockBits(bitmapData);
                    if (checkBoxConvertToGrayScale.IsChecked == true)
                    {
                        // Each pixel becomes R=G=B=0.3R+0.59G+0.11B; the weights sum to 1, so the
                        // result stays within 0..255, e.g. (200,100,50) gives 60+59+5.5 = 124.5,
                        // truncated to 124. Later gray output reads only the blue channel, which
                        // then equals this value.
                        for (j = bitmap.Height - 1; j >= 0; j--)
                            for(i=0;i<bitmap.Width;i++)
                            {
                                //wspó³czynniki odpowiadaj¹ za "percieved luminance"
                                double luminance = 0.3 * bitmap.GetPixel(i, j).R;
                                luminance += 0.59 * (bitmap.GetPixel(i, j)).G;
                                luminance += 0.11 * bitmap.GetPixel(i, j).B;
                                // The int passed to FromArgb has alpha bits 0, but the 24-bit
                                // format stores no alpha, so only the three equal channels are
                                // kept.
                                bitmap.SetPixel(i, j, Color.FromArgb((int)luminance << 16 | (int)luminance << 8 | (int)luminance));
                            }
                    }


                    //wyœwietlam obraz
                    ImageBMP.Source = bitmapSource;
                    // The output name keeps everything before the last dot and adds "F.bmp", so
                    // "C:\img\logo.bmp" becomes "C:\img\logoF.bmp". A path with no dot gives
                    // LastIndexOf = -1, and Remove then throws an ArgumentOutOfRangeException,
                    // which is caught below and shown as a message.
                    bitmap.Save(fileName.Remove(fileName.LastIndexOf('.'), fileName.Length - fileName.LastIndexOf('.')) + "F.bmp", ImageFormat.Bmp);


                    // Same base path with "T.c", e.g. "C:\img\logo.bmp" gives "C:\img\logoT.c"; an
                    // existing file of that name is overwritten.
                    StreamWriter sw = new StreamWriter(fileName.Remove(fileName.LastIndexOf('.'), fileName.Length - fileName.LastIndexOf('.')) + "T.c");

                    // The array name is the file name after the last backslash and cut at its
                    // first dot, so "a.b.bmp" yields "a". To be a valid C identifier, each other
                    // character than a letter, digit or '_' becomes '_', and a leading digit gets
                    // '_' before it, so "2 logo-a.bmp" yields "_2_logo_a".
                    arrayName = fileName.Remove(0, fileName.LastIndexOf('\\') + 1);
                    arrayName = arrayName.Remove(arrayName.IndexOf('.'), arrayName.Length - arrayName.IndexOf('.'));
                    arrayName = System.Text.RegularExpressions.Regex.Replace(arrayName, "^(?=[0-9])|[^A-Za-z0-9_]", "_");

                    //nazwa tablicy, i wymiary obrazu (tutaj 1 bajt dla wysokoœci i szerokoœci, nie zmienia to wielkoœci zajmowanej pamiêci (ale chyba szybciej w ten sposób pokazuje obraz)
                    if (checkBox8bit.IsChecked == true || checkBox8bitSkip.IsChecked == true)
                    {
                        // The 8-bit and skip modes take precedence over the gray and compress
                        // settings: once either box is checked, header and data use the packed
                        // byte format. Width and height go in as two bytes each, high byte first,
                        // keeping only their low 16 bits; e.g. width 320 = 0x0140 gives
                        // "0x01,0x40".
                        int Wwyswietlacza = bitmap.Width;
                        int Hwyswietlacza = bitmap.Height;
                        sw.WriteLine("const unsigned char " + arrayName + "[] = {");
                        sw.WriteLine("0x" + ((Wwyswietlacza & 0xFF00) >> 8).ToString("X2") + ",0x" + (Wwyswietlacza & 0x00FF).ToString("X2") + ",0x"
                            + ((Hwyswietlacza & 0xFF00) >> 8).ToString("X2") + ",0x" + (Hwyswietlacza & 0x00FF).ToString("X2") + ",");
                    }
                    else if(checkBoxConvertToGrayScale.IsChecked==false)
                    {
                        // Colour mode without gray writes both dimensions as 8-digit hex words,
                        // e.g. 320 gives 0x00000140, matching the 32-bit pixel entries.
                        sw.WriteLine("const unsigned int " + arrayName + "[] = {");
                        sw.WriteLine("0x" + bitmap.Width.ToString("X8") + ",0x" + bitmap.Height.ToString("X8") + ",");
                    }
                    else
                    {
                        // Gray RLE entries are count<<8 | value and need 16 bits, hence unsigned
                        // short; uncompressed gray entries are single bytes. Dimensions are
                        // written in decimal here.
                        if (checkBoxCompress.IsChecked == true)
                            sw.WriteLine("const unsigned short " + arrayName + "[] = {");
                        else
                            sw.WriteLine("const unsigned char " + arrayName + "[] = {");
                        sw.WriteLine("  " + bitmap.Width + "," + bitmap.Height + ",");
                    }
                    //jeœli wy³¹czona kompresja, pisz¹ siê s³owa, czyli kolumny, po³¹czone w bajty

                    //zmienne u¿ywane to przechowywania pikseli/kolorów wstawianych w tablicê
                    int wordsInCol = 0;
                    // tmpWord holds the current pixel as an int for run comparison; tmp holds the
                    // packed pixel or entry being written.
                    int tmpWord;
                    uint tmp;
                    byte tmpR, tmpG, tmpB;

                    //u¿ywane w przypadku wstawienia kompresji RLE (pierwszy bajt zawiera liczbê powtórzeñ koloru zapisanego w ostatnich 3 bajtach, czyli np. 0x0A112233 - 0xA czyli 10 razy powtórz kolor 0x112233) w tym przypadku kolumny o takim samym kolorze po prostu uzyskuj¹ licznik wyszy i dopisuj¹ siê do tego samego bajta, po pojawieniu siê nowego koloru licznik jest zerowany
                    int pixelPowtorzeniaTmp = 1;
                    // Value of the run being counted; pierwszyPixel makes the first pixel only
                    // start a run, so the starting -1 is never written.
                    int pixelPowtorzeniaInt = -1;
                    bool pierwszyPixel = true;

                    //jeœli wybrano format 8bit
                    byte tmpPixel;
                    // Skip flags for the left and right pixel of a byte; they are assigned only
                    // when checkBox8bitSkip is checked, otherwise both stay 0.
                    byte pixelSkipTmp1 = 0;
                    byte pixelSkipTmp2 = 0;
                    byte R1bit, G1bit, B1bit, R2bit, G2bit, B2bit;
                    // A channel above 0x7F counts as on: 128 gives 1, 127 gives 0.
                    byte channelThreshold = 0x7F;

                    // The three boxes form the one 3-bit colour flagged as skip, e.g. only R
                    // checked gives (1,0,0), so pixels that threshold to pure red get the flag.
                    byte skip1bitR = 0, skip1bitG = 0, skip1bitB = 0;
                    if (checkBox8bitSkipR.IsChecked == true)
                        skip1bitR = 1;
                    if (checkBox8bitSkipG.IsChecked == true)
                        skip1bitG = 1;
                    if (checkBox8bitSkipB.IsChecked == true)
                        skip1bitB = 1;
                    if (checkBox8bit.IsChecked == true || checkBox8bitSkip.IsChecked == true)
                    {
                        // RotateFlip with Rotate180FlipX mirrored the rows, so running j from
                        // Height-1 down to 0 visits the file's rows top to bottom. Each byte packs
                        // two neighbouring pixels: bit 7 is the left pixel's skip flag and bits
                        // 6-4 its R, G, B; bit 3 and bits 2-0 do the same for the right pixel.
                        for (j = bitmap.Height - 1; j >= 0; j--)
                        {
                            // Steps two pixels at a time, so a row yields (Width+1)/2 bytes; for
                            // odd width the last byte's right half is filled with zero bits.
                            for (i = 0; i < bitmap.Width; i += 2)
                            {
                                if ((bitmap.GetPixel(i, j)).R > channelThreshold)
                                    R1bit = 1;
                                else
                                    R1bit = 0;
                                if ((bitmap.GetPixel(i, j)).G > channelThreshold)
                                    G1bit = 1;
                                else
                                    G1bit = 0;
                                if (bitmap.GetPixel(i, j).B > channelThreshold)
                                    B1bit = 1;
                                else
                                    B1bit = 0;
                                if (i < bitmap.Width - 1)
                                {
                                    if ((bitmap.GetPixel(i + 1, j)).R > channelThreshold)
                                        R2bit = 1;
                                    else
                                        R2bit = 0;
                                    if ((bitmap.GetPixel(i + 1, j)).G > channelThreshold)
                                        G2bit = 1;
                                    else
                                        G2bit = 0;
                                    if (bitmap.GetPixel(i + 1, j).B > channelThreshold)
                                        B2bit = 1;
                                    else
                                        B2bit = 0;
                                }
                                else
                                {
                                    // With no right pixel its colour bits are 0; in skip mode it
                                    // still gets the skip flag when no skip box is checked, since
                                    // (0,0,0) then equals the skip colour.
                                    R2bit = 0;
                                    G2bit = 0;
                                    B2bit = 0;
                                }
                                if (checkBox8bitSkip.IsChecked == true)
                                {
                                    if (R1bit == skip1bitR && G1bit == skip1bitG && B1bit == skip1bitB)
                                        pixelSkipTmp1 = 1;
                                    else
                                        pixelSkipTmp1 = 0;
                                    if (R2bit == skip1bitR && G2bit == skip1bitG && B2bit == skip1bitB)
                                        pixelSkipTmp2 = 1;
                                    else
                                        pixelSkipTmp2 = 0;
                                }
                                // Example: left pixel (200,50,200) gives R1=1, G1=0, B1=1 and
                                // right pixel (0,0,255) gives 0,0,1; without skip flags the byte
                                // is 0x40|0x10|0x01 = 0x51.
                                tmpPixel = (byte)((pixelSkipTmp1 << 7) | (R1bit << 6) | (G1bit << 5) | (B1bit << 4)
                                    | (pixelSkipTmp2 << 3) | (R2bit << 2) | (G2bit << 1) | B2bit);
                                // The array's last byte gets no trailing comma. It sits at i =
                                // Width-2 for even width and i = Width-1 for odd width in row j =
                                // 0; since i is always even, only one of the two ever matches.
                                if (j == 0 && (i == bitmap.Width - 2 || i == bitmap.Width - 1))
                                    sw.Write("0x" + tmpPixel.ToString("X2"));
                                else
                                    sw.Write("0x" + tmpPixel.ToString("X2") + ",");
                                wordsInCol++;
                                // wordsInCol is not reset per row, so lines break every 32 bytes
                                // regardless of where rows end.
                                if (wordsInCol == 32)
                                {
                                    sw.WriteLine("");
                                    wordsInCol = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = bitmap.Height - 1; j >= 0; j--)
                        {
                            for (i = 0; i < bitmap.Width; i++)
                            {
                                if (checkBoxConvertToGrayScale.IsChecked == false)
                                {
                                    // Packs R into bits 0-7, G into 8-15 and B into 16-23, so
                                    // R=0x11, G=0x22, B=0x33 prints as 0x00332211.
                                    tmp = bitmap.GetPixel(i, j).R;
                                    tmp |= (uint)(bitmap.GetPixel(i, j)).G << 8;
                                    tmp |= (uint)(bitmap.GetPixel(i, j)).B << 16;

                                    if (checkBoxCompress.IsChecked == true)
                                    {
                                        // A run is written only when a different pixel ends it, as
                                        // a count byte above the 24-bit colour; the run state is
                                        // never reset between rows, so runs span row ends.
                                        tmpWord = (int)tmp;
                                        if (pierwszyPixel == true)
                                            pierwszyPixel = false;
                                        else
                                        {
                                            if (pixelPowtorzeniaInt == tmpWord)
                                            {
                                                pixelPowtorzeniaTmp++;
                                                // The count includes the current pixel; on reaching
                                                // 256 a full run of 255 is written and the current
                                                // pixel starts a new run of 1. E.g. 300 equal pixels
                                                // give a 0xFF entry, then at the end a 0x2D entry,
                                                // 255+45 = 300.
                                                if (pixelPowtorzeniaTmp == 0x100)
                                                {
                                                    // With this packing, bits 16..23 hold blue and bits
                                                    // 0..7 hold red, so the word is written as count,
                                                    // then B, G, R.
                                                    tmpB = (byte)(pixelPowtorzeniaInt >> 16);
                                                    tmpG = (byte)(pixelPowtorzeniaInt >> 8);
                                                    tmpR = (byte)pixelPowtorzeniaInt;
                                                    sw.Write("0xFF" + tmpB.ToString("X2") + tmpG.ToString("X2") + tmpR.ToString("X2") + ",");
                                                    wordsInCol++;
                                                    pixelPowtorzeniaTmp = 1;
                                                }
                                            }
                                            else
                                            {
                                                tmpB = (byte)(pixelPowtorzeniaInt >> 16);
                                                tmpG = (byte)(pixelPowtorzeniaInt >> 8);
                                                tmpR = (byte)(pixelPowtorzeniaInt);
                                                // The count is at most 255 here, because it is reset
                                                // on reaching 256, so the byte cast keeps it whole.
                                                sw.Write("0x" + ((byte)pixelPowtorzeniaTmp).ToString("X2") + tmpB.ToString("X2") + tmpG.ToString("X2") + tmpR.ToString("X2")
                                                    + ",");
                                                wordsInCol++;
                                                pixelPowtorzeniaTmp = 1;
                                            }
                                        }

                                        // The current pixel becomes the run value for the next
                                        // comparison, also right after the first pixel.
                                        pixelPowtorzeniaInt = tmpWord;
                                    }
                                    else
                                    {
                                        // Uncompressed output: the last pixel, in the final column
                                        // of row 0, gets no comma.
                                        if (j == 0 && i == bitmap.Width - 1)
                                            sw.Write("0x" + tmp.ToString("X8"));
                                        else
                                            sw.Write("0x" + tmp.ToString("X8") + ",");
                                        wordsInCol++;
                                    }
                                }
                                else
                                {
                                    if (checkBoxCompress.IsChecked == true)
                                    {
                                        // After the gray pass R, G and B are equal, so blue alone
                                        // is the gray value.
                                        tmpWord = bitmap.GetPixel(i, j).B;


                                        if (pierwszyPixel == true)
                                            pierwszyPixel = false;
                                        else
                                        {
                                            if (pixelPowtorzeniaInt == tmpWord)
                                            {
                                                pixelPowtorzeniaTmp++;
                                                if (pixelPowtorzeniaTmp == 0x100)
                                                {
                                                    // A full 255-pixel run: 0xFF in the high byte over
                                                    // the gray value.
                                                    tmp = (uint)(0xff00 | pixelPowtorzeniaInt);
                                                    sw.Write("0x" + tmp.ToString("X") + ",");
                                                    wordsInCol++;
                                                    pixelPowtorzeniaTmp = 1;
                                                }
                                            }
                                            else
                                            {
                                                // E.g. 10 pixels of 0x80 give 0xA80; entries use
                                                // "X", so they have no leading zeros.
                                                tmp = (uint)(pixelPowtorzeniaTmp << 8 | pixelPowtorzeniaInt);
                                                sw.Write("0x" + tmp.ToString("X") + ",");
                                                wordsInCol++;
                                                pixelPowtorzeniaTmp = 1;
                                            }
                                        }

                                        pixelPowtorzeniaInt = tmpWord;
                                    }
                                    else
                                    {
                                        // One gray byte per pixel in unpadded hex, e.g. 5 prints
                                        // as 0x5.
                                        tmpPixel = (bitmap.GetPixel(i, j)).B;
                                        if (j == 0 && i == bitmap.Width - 1)
                                            sw.Write("0x" + tmpPixel.ToString("X"));
                                        else
                                            sw.Write("0x" + tmpPixel.ToString("X") + ",");
                                        wordsInCol++;
                                    }
                                }
                                // Lines break every 16 written entries; in RLE modes only emitted
                                // runs count.
                                if (wordsInCol == 16)
                                {
                                    sw.WriteLine("");
                                    wordsInCol = 0;
                                }
                            }
                        }
                        // After the loop the final run is still held in the counter and value and
                        // has not been written. The branches below write it as the array's last
                        // entry, without a comma, for gray and colour RLE. Uncompressed modes
                        // write nothing here.
                        if (pixelPowtorzeniaTmp != 0)
                        {
                            if (checkBoxCompress.IsChecked == true)
                            {
                                if (checkBoxConvertToGrayScale.IsChecked == true)
                                {
                                    tmp = (uint)(pixelPowtorzeniaTmp << 8 | pixelPowtorzeniaInt);
                                    sw.WriteLine("0x" + tmp.ToString("X"));
                                }
                            }

                            if (checkBoxCompress.IsChecked == true)
                            {
                                if (checkBoxConvertToGrayScale.IsChecked == false)
                                {
                                    tmpB = (byte)(pixelPowtorzeniaInt >> 16);
                                    tmpG = (byte)(pixelPowtorzeniaInt >> 8);
                                    tmpR = (byte)(pixelPowtorzeniaInt);
                                    sw.Write("0x" + ((byte)pixelPowtorzeniaTmp).ToString("X2") + tmpB.ToString("X2") + tmpG.ToString("X2") + tmpR.ToString("X2"));
                                }
                            }
                        }
                    }
                    // Close flushes the C file to disk; the clone is disposed only after both
                    // outputs have been written.
                    sw.WriteLine("};");
                    sw.Close();
                    bitmap.Dispose();

                }
                // A corrupt or non-image file makes the Bitmap constructor throw an
                // ArgumentException, and a folder that cannot be written makes the saving throw,
                // so every exception is shown as a message instead of closing the program.
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message + " - Cannot open file");
                }
            }
            else
            {
                // Shown when the dialog is cancelled or closed without a selection.
                MessageBox.Show("Cannot open file");
            }
        }

        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_2(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_3(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_4(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_5(object sender, RoutedEventArgs e)
        {

        }

        private void checkBox_Checked_6(object sender, RoutedEventArgs e)
        {

        }
    }
}
