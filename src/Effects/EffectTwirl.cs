/*
 * Twirls pixels inside a circle of radius half the width around the centre. Each output pixel's
 * offset is turned into a distance and angle using the base class sqrt and aTan tables. The angle
 * is increased by an amount that falls off with the cube of distance, and the source is read at
 * the rotated position through the sin and cos tables. Pixels whose squared offset exceeds
 * (radius+1)² are copied as they are, and each twirled pixel averages the samples listed in
 * aaList.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FunShot.Effects
{
    public class EffectTwirl : EffectBase
    {
        #region Constructor
        public EffectTwirl()
        {
            _twist = 20;
            // Squares the twist but keeps its sign, so the default 20 becomes 400 and -3 would
            // become -9. The default constructor matches EffectTwirl(20).
            _twist = _twist * _twist * Math.Sign(_twist);
        }
        public EffectTwirl(int twist)
        {
            _twist = twist * twist * Math.Sign(twist);
        }
        #endregion
        #region Member
        private float _twist;
        #endregion

        public override WriteableBitmap Process(WriteableBitmap wb)
        {
            WriteableBitmap wbTmp = new WriteableBitmap(wb.PixelWidth, wb.PixelHeight);

            int[] p = wb.Pixels;
            int[] mp = wbTmp.Pixels;

            int w = wb.PixelWidth;
            int h = wb.PixelHeight;

            int xMid = wb.PixelWidth / 2;
            int yMid = wb.PixelHeight / 2;
            int radius = xMid;

            int radiusTop = (radius + 1) * (radius + 1);
            // With AA set to 1, there are two samples, at offsets (0,0) and (1,1). AAs1 is the
            // divisor, also 2.
            int AA = 1;
            int AAd1 = AA * AA + 1;
            int AAs1 = AA * AA + 1;


            // 배열 초기화
            Point[] aaList = new Point[AAd1];
            for (int i = 0; i < AAd1; i++)
            {
                Point pt = new Point(i * AA, i);
                aaList[i] = pt;
            }

            int rr, gg, bb;

            float dist, angle, factor;
            int it;

            for (int y = 0; y < h; ++y)
            {
                int dy = y - yMid;
                for (int x = 0; x < w; ++x)
                {
                    int dx = x - xMid;

                    if ((dx * dx) + (dy * dy) > radiusTop)
                    {
                        // out 
                        mp[y * w + x] = p[y * w + x];// 원본 픽셀
                        continue;
                    }

                    rr = 0;
                    gg = 0;
                    bb = 0;

                    for (int i = 0; i < AAd1; i++)
                    {
                        {
                            int fx = (int)(dx + aaList[i].X);
                            int fy = (int)(dy + aaList[i].Y);

                            dist = sqrt[fx * fx + fy * fy];

                            angle = aTan[(fy + 320) * 384 + fx + 192] * 6.283185f / 360; //6.283185 is 2 Pi for degree 360

                            factor = 1 - dist / radius;
                            // Beyond the radius the factor is clamped to 0. Example with radius
                            // 240 at distance 120: 0.5 cubed is 0.125, and with twist 400 that
                            // adds 0.5 radians.
                            factor = (factor < 0) ? 0 : factor * factor * factor;

                            angle += (factor * _twist) / 100.0f;
                            // A single step brings the angle back into 0 to 2π.
                            if (angle < 0)
                                angle += 6.283185f;
                            else if (angle >= 6.283185)
                                angle -= 6.283185f;

                            // 57.2957979 converts radians to degrees; the truncated value indexes
                            // the sin and cos tables.
                            it = (int)(angle * 57.2957979);

                            // 회전된 이미지 추출
                            int pixel = p[(int)(yMid + dist * sin[it]) * w + (int)(xMid + dist * cos[it])];

                            rr += (pixel & 0x00ff0000) >> 16;
                            gg += (pixel & 0x0000ff00) >> 8;
                            bb += pixel & 0x000000ff;
                        }
                    }
                    // Averages the channel sums over the samples and sets full alpha.
                    mp[y * w + x] = -16777216 |
                        ((byte)(rr / AAs1) << 16) |
                        ((byte)(gg / AAs1) << 8) |
                        (byte)(bb / AAs1);
                }
            }

            return wbTmp;
        }
    }
}
