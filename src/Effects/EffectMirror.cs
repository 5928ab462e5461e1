using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectMirror : EffectBase
    {
        /// <summary>
        /// Environment: Windows Phone 7
        /// </summary>
        /// <param name="wb">WriteableBitmap</param>
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap outPut = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int[] pix = wb.Pixels;
            int[] outpix = outPut.Pixels;
            int w = wb.PixelWidth;//原图位图宽度   
            int h = wb.PixelHeight;//原图位图高度   
            int xBound = (w + 1) / 2;//x轴镜像范围   
            for (int y = 0; y < h; y++)//遍历原图位图   
            {
                // With odd width the middle column is copied onto itself.
                for (int x = 0; x < xBound; x++)
                {
                    outpix[y * w + x] = pix[y * w + x];//设置该点为原图该点颜色   
                    // Only the left half is read; w=5 gives xBound 3, filling columns 0,4 and 1,3 and 2.
                    outpix[y * w + w - 1 - x] = pix[y * w + x];//设置对称点为原图该点颜色   
                }
            }
            return outPut;//返回镜像图像   
        }
    }
}
