/*
 * Squeezes the middle of the image toward its centre in two passes. The first pass remaps whole
 * rows: the outer tenth at top and bottom is doubled in height, the next bands shift toward the
 * centre, and the middle band keeps every other row. The second pass does the same with columns,
 * doubling a twelfth on each side. Both passes write into one new bitmap of the same size, and the
 * column pass reads from a copy of the row pass result.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectSqueeze : EffectBase
    {
        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            // Source and result have equal sizes, so transformedWidth serves as the row stride for
            // both pixel arrays.
            WriteableBitmap transformedBitmap = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);
            int transformedWidth = wb.PixelWidth;
            int transformedHeight = wb.PixelHeight;

            // These band limits are rounded separately, so for some sizes the target rows may not
            // meet exactly and a row can be left unwritten or written twice. The bottom band is as
            // high as the top one, so its doubled rows end at the last row.
            int topHeight = (int)Math.Round(wb.PixelHeight * 0.1);
            int insideTopY = (int)Math.Round(wb.PixelHeight * 0.3);
            int insideBottomY = (int)Math.Round(wb.PixelHeight * 0.7);
            int bottomY = wb.PixelHeight - topHeight;//Lower part as button from 90% height 
            // For height 100: topHeight is 10, insideTopY 30, insideBottomY 70 and bottomY 90, so
            // innerHeight is 40 and innerEnd 80. Source rows 0-9 fill 0-19, rows 10-29 go to
            // 20-39, the even rows of 30-69 go to 40-59, rows 70-89 go to 60-79, and rows 90-99
            // fill 80-99.
            int innerHeight = topHeight + insideTopY;
            int innerEnd = bottomY - topHeight;

            for (int i = 0; i < transformedHeight; i++)//Per line
            {
                for (int j = 0; j < transformedWidth; j++)//Per pixel
                {
                    if (i < topHeight)
                    {
                        // Top
                        transformedBitmap.Pixels[2 * i * transformedWidth + j] = transformedBitmap.Pixels[(2 * i + 1) * transformedWidth + j] = wb.Pixels[i * transformedWidth + j];
                    }
                    else if (i < insideTopY)
                    {
                        // Inside Top                        
                        transformedBitmap.Pixels[(i + topHeight) * transformedWidth + j] = wb.Pixels[i * transformedWidth + j];
                    }
                    else if (i < insideBottomY)
                    {
                        // Inside - squeeze it
                        if ((i - insideTopY) % 2 == 0)
                        {
                            // Rows at an odd offset from insideTopY are dropped, which halves the
                            // middle band; the kept rows start at innerHeight, right after the
                            // shifted inside-top band.
                            transformedBitmap.Pixels[((i - insideTopY) / 2 + innerHeight) * transformedWidth + j] = wb.Pixels[i * transformedWidth + j];
                        }
                    }
                    else if (i < bottomY)
                    {
                        // Inside Bottom
                        transformedBitmap.Pixels[(i - topHeight) * transformedWidth + j] = wb.Pixels[i * transformedWidth + j];

                    }
                    else
                    {
                        // Bottom
                        transformedBitmap.Pixels[(2 * (i - bottomY) + innerEnd) * transformedWidth + j] = transformedBitmap.Pixels[(2 * (i - bottomY) + innerEnd + 1) * transformedWidth + j] = wb.Pixels[i * transformedWidth + j];
                    }
                }
            }

            // The column pass would otherwise read from the array it is writing. The left band
            // writes columns 2j and 2j+1, so without this copy column 2 would already be
            // overwritten by the time j reaches 2.
            int[] rowPass = (int[])transformedBitmap.Pixels.Clone();

            int leftWidth = (int)Math.Round(wb.PixelWidth * 1.0 / 12.0);
            int insideLeftX = (int)Math.Round(wb.PixelWidth * 4.0 / 12.0);
            int insideRightX = (int)Math.Round(wb.PixelWidth * 8.0 / 12.0);
            int rightX = (int)Math.Round(wb.PixelWidth * 11.0 / 12.0);//Right side button from 11/12 width 
            // For width 120: leftWidth is 10, insideLeftX 40, insideRightX 80 and rightX 110, so
            // innerWidth is 50 and innerWEnd 100. Columns 0-9 fill 0-19, columns 10-39 go to
            // 20-49, the even columns of 40-79 go to 50-69, columns 80-109 go to 70-99, and
            // columns 110-119 fill 100-119.
            int innerWidth = leftWidth + insideLeftX;
            int innerWEnd = rightX - leftWidth;

            for (int i = 0; i < transformedHeight; i++)//Per line
            {
                for (int j = 0; j < transformedWidth; j++)//Per pixel
                {
                    if (j < leftWidth)
                    {
                        // Left
                        transformedBitmap.Pixels[i * transformedWidth + j*2] = transformedBitmap.Pixels[i * transformedWidth + j*2+1] = rowPass[i * transformedWidth + j];
                    }
                    else if (j < insideLeftX)
                    {
                        // Inside Left
                        transformedBitmap.Pixels[i * transformedWidth + (j + leftWidth)] = rowPass[i * transformedWidth + j];
                    }
                    else if (j < insideRightX)
                    {
                        if((j-insideLeftX)%2 ==0)
                        {
                            transformedBitmap.Pixels[i * transformedWidth + (j - insideLeftX) / 2 + innerWidth] = rowPass[i * transformedWidth + j];       
                        }
                    }
                    else if (j < rightX)
                    {
                        // Inside Right
                        transformedBitmap.Pixels[i * transformedWidth + (j - leftWidth)] = rowPass[i * transformedWidth + j];
                    }
                    else
                    {
                        // Right
                        transformedBitmap.Pixels[i * transformedWidth + (j - rightX) * 2 + innerWEnd] = transformedBitmap.Pixels[i * transformedWidth + (j - rightX) * 2 + innerWEnd+1] = rowPass[i * transformedWidth + j];
                    }
                }
            }

            return transformedBitmap;
        }
    }
}
