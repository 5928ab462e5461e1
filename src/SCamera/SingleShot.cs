/*
 * Wraps one captured bitmap and its effect. GetEffectedWB and Save cut a 384 by 640 portrait image
 * out of a 640-wide landscape source, mirrored differently depending on CameraControl's IsFFCMode,
 * then pass it through the effect. Save also hands the result to CameraControl to store.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using FunShot.Effects;

namespace FunShot.SCamera
{
    public class SingleShot : Shot
    {
        public SingleShot()
        {
        }

        public SingleShot(WriteableBitmap wb, EffectBase effect)
        {
            this._wb = wb;
            this._effect = effect;
        }

        /// <summary>
        /// Takes over the bitmap and effect of the given shot; a null shot returns false and leaves
        /// this shot unchanged.
        /// </summary>
        public override bool Add(Shot shot)
        {
            if (shot == null)
                return false;

            this._wb = shot.GetWB();
            this._effect = shot.GetEffect();
            return true;
        }

        public override WriteableBitmap GetEffectedWB()
        {
            WriteableBitmap wb = new WriteableBitmap(384, 640);
            // Source rows 48 to 431 become output columns, row i going to column 431-i, so row 48
            // lands in column 383; source column j becomes output row j. The source needs at least
            // 432 rows of 640 pixels.
            if (!CameraControl.Instance.IsFFCMode)
            {
                for (int i = 48; i < 432; i++)
                    for (int j = 0; j < 640; j++)
                        wb.Pixels[j * 384 + (431 - i)] = _wb.Pixels[i * 640 + j];
            }
            else
            {
                // Same as above but source column j goes to output row 639-j, e.g. column 0 lands
                // on the bottom row.
                for (int i = 48; i < 432; i++)
                    for (int j = 0; j < 640; j++)
                        wb.Pixels[(639 - j) * 384 + (431 - i)] = _wb.Pixels[i * 640 + j];
            }
            // The effect always receives a 384 by 640 bitmap.
            return _effect.Process(wb);
        }
        /// <summary>
        /// Save the shot with its effect to the saved pictures
        /// </summary>
        /// <returns>true if success, false otherwise.</returns>
        public override bool Save()
        {
            // Repeats the transform of GetEffectedWB so the saved picture matches what that method
            // returns.
            WriteableBitmap wb = new WriteableBitmap(384, 640);
            if (!CameraControl.Instance.IsFFCMode)
            {
                for (int i = 48; i < 432; i++)
                    for (int j = 0; j < 640; j++)
                        wb.Pixels[j * 384 + (431 - i)] = _wb.Pixels[i * 640 + j];
            }
            else
            {
                for (int i = 48; i < 432; i++)
                    for (int j = 0; j < 640; j++)
                        wb.Pixels[(639 - j) * 384 + (431 - i)] = _wb.Pixels[i * 640 + j];
            }
            wb = _effect.Process(wb);

            // True is returned only once this call returns; an exception from it propagates to the
            // caller.
            CameraControl.Instance.SaveToSavedPictures(wb);

            return true;
        }

        /// <summary>
        /// Delete the shot
        /// </summary>
        /// <returns>true if success, false otherwise.</returns>
        public override bool Delete()
        {
            return true;
        }
    }   
}
