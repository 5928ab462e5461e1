using System.Windows.Media.Imaging;
using FunShot.Effects;

namespace FunShot.SCamera
{
    /// <summary>
    /// Base shot. Add, Save and Delete succeed without doing anything; subclasses override them.
    /// </summary>
    public class Shot
    {
        protected WriteableBitmap _wb;
        protected EffectBase _effect;
        /// <summary>
        /// Leaves _wb and _effect null, and GetEffectedWB needs both to be set.
        /// </summary>
        public Shot() { }

        /// <summary>
        /// Add a shot to this shot.
        /// </summary>
        /// <param name="shot"> the shot to add </param>
        /// <returns>true if succeed, false otherwise</returns>
        public virtual bool Add(Shot shot)
        {
            return true;
        }
        
        /// <summary>
        /// Build the WriteableBitmap with the effect applied
        /// </summary>
        /// <returns>WriteableBitmap of the full view</returns>
        public virtual WriteableBitmap GetEffectedWB()
        {
            WriteableBitmap wb = new WriteableBitmap(480, 640);
            if (_wb.PixelWidth > _wb.PixelHeight)
            {
                for (int i = 48; i < 432; i++)
                    for (int j = 0; j < 640; j++)
                        wb.Pixels[j * 480 + (479 - i)] = _wb.Pixels[i * 640 + j];
            }
            else
            {
                // Keeps only columns 48 to 431 of each 480-wide source row: a 384-wide band in the
                // middle of the 480-wide output.
                for (int i = 0; i < 640; i++)
                    for (int j = 48; j < 432; j++)
                        wb.Pixels[i * 480 + j] = _wb.Pixels[i * 480 + j];
            }

            return _effect.Process(wb);
        }

        /// <summary>
        /// Get the original WriteableBitmap of the shot
        /// </summary>
        /// <returns>WriteableBitmap of the shot</returns>
        public virtual WriteableBitmap GetWB()
        {
            // Returns the stored bitmap itself.
            return _wb;
        }


        public virtual EffectBase GetEffect() 
        {
            return _effect;
        }

        /// <summary>
        /// Save the shot
        /// </summary>
        /// <returns>true if success, false otherwise.</returns>
        public virtual bool Save()
        {
            return true;
        }

        /// <summary>
        /// Delete the shot
        /// </summary>
        /// <returns>true if success, false otherwise.</returns>
        public virtual bool Delete()
        {
            return true;
        }

        /// <summary>
        /// Returns the unprocessed bitmap unchanged.
        /// </summary>
        public virtual WriteableBitmap Shake()
        {
            return _wb;
        }
    }
}
