/*
 * Builds a kaleidoscope picture by copying a triangular wedge of the input into a new bitmap of
 * the same size and filling the rest with mirror images of that wedge. Process first copies the
 * wedge and its upside-down twin, then reflects each wedge pixel across the wedge's two slanted
 * edges, and then mirrors the filled area further outward. The branch depends on orientation, and
 * several passes read back from the output buffer, so the passes must run in this order. The input
 * pixels are only read.
 */
namespace FunShot.Effects
{
    using System.Windows.Media.Imaging;

    public class EffectKaleidoscope : EffectBase
    {
        /// <summary>
        /// 라이브뷰, 캡쳐샷에 처리할 이펙트 음 
        /// </summary>
        /// <param name="wb">원본 이미저리</param>
        /// <returns>프로세스된 결과</returns>
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            // Pixels that no pass reaches keep whatever the new bitmap starts with.
            WriteableBitmap wc = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int[] buf = wb.Pixels;
            int[] buf1 = wc.Pixels;
            int width = wb.PixelWidth;
            int height = wb.PixelHeight;

            int x_ = 0;
            int y_ = 0;
            double[] rectSlopeWidth = { 1, 1, 1, 1 };
            double[] rectSlopeHeight = { 1, -1, -1, 1 };

            double[] rectConstW = new double[4];

            int constY = 0;

            if (width > height)
            {
                rectConstW[0] = -width / 2;
                rectConstW[1] = -width / 2;
                rectConstW[2] = height - width / 2;
                rectConstW[3] = -height - width / 2;

                constY = 0;

                // Row i spans columns width/2 − i to width/2 + i, so the wedge widens by one pixel
                // per side each row. For example, width 8 and height 4 give columns 4, 3..5 and
                // 2..6 for rows 0 to 2. Each row is also written to row height−1−i.
                for (int i = constY; i <= height / 2; i++)
                {
                    for (int j = width / 2 - i; j <= width / 2 + i; j++)
                    {
                        buf1[(i * width) + j] = buf[(i * width) + j];
                        buf1[((height - 1 - i) * width) + j] = buf[(i * width) + j];
                    }
                }

                for (int i = constY; i <= height / 2; i++)
                {
                    for (int j = width / 2 - i; j <= width / 2 + i; j++)
                    {
                        x_ = (int)(j - (2 * rectSlopeWidth[0]) * (((rectSlopeWidth[0] * j) + (rectSlopeHeight[0] * i) + rectConstW[0]) / ((rectSlopeWidth[0] * rectSlopeWidth[0]) + (rectSlopeHeight[0] * rectSlopeHeight[0]))));
                        y_ = (int)(i - (2 * rectSlopeHeight[0]) * (((rectSlopeWidth[0] * j) + (rectSlopeHeight[0] * i) + rectConstW[0]) / ((rectSlopeWidth[0] * rectSlopeWidth[0]) + (rectSlopeHeight[0] * rectSlopeHeight[0]))));

                        if ((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height))
                        {
                            buf1[(y_ * width) + x_] = buf[(i * width) + j];
                            // The reflected pixel also goes to the vertically flipped row,
                            // matching the bottom-half copy.
                            buf1[((height - 1 - y_) * width) + x_] = buf[(i * width) + j];
                        }

                        x_ = (int)(j - (2 * rectSlopeWidth[1]) * (((rectSlopeWidth[1] * j) + (rectSlopeHeight[1] * i) + rectConstW[1]) / ((rectSlopeWidth[1] * rectSlopeWidth[1]) + (rectSlopeHeight[1] * rectSlopeHeight[1]))));
                        y_ = (int)(i - (2 * rectSlopeHeight[1]) * (((rectSlopeWidth[1] * j) + (rectSlopeHeight[1] * i) + rectConstW[1]) / ((rectSlopeWidth[1] * rectSlopeWidth[1]) + (rectSlopeHeight[1] * rectSlopeHeight[1]))));

                        if ((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height))
                        {
                            buf1[(y_ * width) + x_] = buf[(i * width) + j];
                            buf1[((height - 1 - y_) * width) + x_] = buf[(i * width) + j];
                        }
                    }
                }

                // Columns are mirrored outward about x = (width−height)/2 and x =
                // (width+height)/2, reading from buf1. For width 8 and height 4, column 3 goes to
                // 1 and column 5 goes to 7. Targets outside the row are skipped.
                for (int i = 0; i < height; i++)
                {
                    for (int j = (width - height) / 2; j <= (width + height) / 2; j++)
                    {
                        if (((j >= 0) && (i >= 0) && (j < width) && (i < height)) && ((width - height - j) >= 0))
                        {
                            buf1[(i * width) + (width - height - j)] = buf1[(i * width) + j];
                        }

                        if (((j >= 0) && (i >= 0) && (j < width) && (i < height)) && ((width + height - j) < width))
                        {
                            buf1[(i * width) + (width + height - j)] = buf1[(i * width) + j];
                        }
                    }
                }
            }
            else
            {
                // The portrait lines are x + y = height/2 and x − y = width − height/2, and they
                // meet near column width/2 on row (height−width)/2.
                rectConstW[0] = -height / 2;
                rectConstW[1] = height / 2 - width;
                rectConstW[2] = height / 2;
                rectConstW[3] = -height / 2 - width;

                // In portrait, the wedge starts at row (height-width)/2, so the widest row
                // height/2 spans the full width, and no further than its last column.
                constY = (height - width) / 2;

                for (int i = constY; i <= height / 2; i++)
                {
                    for (int j = (height / 2) - i; j <= System.Math.Min(i - (height / 2) + width, width - 1); j++)
                    {
                        buf1[(i * width) + j] = buf[(i * width) + j];
                        buf1[((height - 1 - i) * width) + j] = buf[(i * width) + j];
                    }
                }

                // This pass reads from buf1 and relies on the wedge copy just made.
                for (int i = constY; i <= height / 2; i++)
                {
                    for (int j = (height / 2) - i; j <= System.Math.Min(i - (height / 2) + width, width - 1); j++)
                    {
                        x_ = (int)(j - (2 * rectSlopeWidth[0]) * (((rectSlopeWidth[0] * j) + (rectSlopeHeight[0] * i) + rectConstW[0]) / ((rectSlopeWidth[0] * rectSlopeWidth[0]) + (rectSlopeHeight[0] * rectSlopeHeight[0]))));
                        y_ = (int)(i - (2 * rectSlopeHeight[0]) * (((rectSlopeWidth[0] * j) + (rectSlopeHeight[0] * i) + rectConstW[0]) / ((rectSlopeWidth[0] * rectSlopeWidth[0]) + (rectSlopeHeight[0] * rectSlopeHeight[0]))));

                        if ((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height))
                        {
                            buf1[(y_ * width) + x_] = buf1[(i * width) + j];
                            buf1[((height - 1 - y_) * width) + x_] = buf1[(i * width) + j];
                        }

                        x_ = (int)(j - (2 * rectSlopeWidth[1]) * (((rectSlopeWidth[1] * j) + (rectSlopeHeight[1] * i) + rectConstW[1]) / ((rectSlopeWidth[1] * rectSlopeWidth[1]) + (rectSlopeHeight[1] * rectSlopeHeight[1]))));
                        y_ = (int)(i - (2 * rectSlopeHeight[1]) * (((rectSlopeWidth[1] * j) + (rectSlopeHeight[1] * i) + rectConstW[1]) / ((rectSlopeWidth[1] * rectSlopeWidth[1]) + (rectSlopeHeight[1] * rectSlopeHeight[1]))));

                        if ((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height))
                        {
                            buf1[(y_ * width) + x_] = buf1[(i * width) + j];
                            buf1[((height - 1 - y_) * width) + x_] = buf1[(i * width) + j];
                        }

                        // This copies to column width − j in rows (height−width)−i and i+width.
                        // Each copy happens only when the line-1 reflection above landed inside
                        // the bitmap.
                        if (((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height)) && (((height - width) - i) >= 0) && ((width - j) >= 0))
                        {
                            buf1[((height - width) - i) * width + (width - j)] = buf1[(i * width) + j];
                        }

                        if (((x_ >= 0) && (y_ >= 0) && (x_ < width) && (y_ < height)) && ((i + width) < height))
                        {
                            buf1[((i + width) * width) + (width - j)] = buf1[(i * width) + j];
                        }
                    }
                }
            }

            return wc;
        }
    }
}
