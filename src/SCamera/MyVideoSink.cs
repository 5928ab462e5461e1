/*
 * Receives raw camera frames and passes at most one at a time to a CameraControl on that control's
 * dispatcher thread, through one reused bitmap. The control's IsProcessing flag gates this: a
 * frame is queued only when the flag is false, and the flag is set before queuing. Frames that
 * arrive while the flag is set are dropped. Once capture stops, the control reference is cleared
 * so that later samples and queued callbacks return early. Every sample also updates a rough
 * frames-per-second figure in dFPS.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FunShot.SCamera
{
	public class MyVideoSink : VideoSink
	{
		VideoFormat vidFormat;
        WriteableBitmap wbTemp;

        CameraControl _CameraControl;
        public event EventHandler CaptureStarted;

        // for fps debugging
        int nTime = 0;
        long lTime = 0;
        public double dFPS;
        long lastSampleTime = 0;

        public MyVideoSink(CameraControl cameraControl)
		{
            _CameraControl = cameraControl;
            // One 640×480 buffer is reused for every frame and filled on the UI thread.
            wbTemp = new WriteableBitmap(640, 480);
		}

        protected override void OnCaptureStarted()
        {
            if (CaptureStarted != null)
            {
                CaptureStarted(this, null);
            }
        }

        protected override void OnCaptureStopped()
        {
            // Makes OnSample and any callback already queued skip their work.
            _CameraControl = null;
        }

		protected override void OnFormatChange(VideoFormat videoFormat)
		{
			// Save video format
			vidFormat = videoFormat;
		}

		protected override void OnSample(long sampleTime, long frameDuration, byte[] sampleData)
		{
            // Read once: capture may stop, and clear the field, on another thread at any time.
            CameraControl cameraControl = _CameraControl;
            if (cameraControl == null)
            {
                return;
            }

            // Drops frames while an earlier one is still queued or being processed.
            if (!cameraControl.IsProcessing)
            {
                cameraControl.IsProcessing = true;
                cameraControl.Dispatcher.BeginInvoke(() =>
                {
                    // Capture may stop between queuing and running. Clearing the flag here avoids
                    // leaving it set.
                    if (_CameraControl == null)
                    {
                        cameraControl.IsProcessing = false;
                        return;
                    }

                    if (!cameraControl.IsPause)
                    {
                        // BlockCopy counts bytes, while Pixels holds one int (4 bytes) per pixel.
                        System.Buffer.BlockCopy(sampleData, 0, wbTemp.Pixels, 0, sampleData.Length);

                        cameraControl.Process(wbTemp);
                    }
                    else
                    {
                        // A paused frame is skipped, and the flag is cleared so the next frame can
                        // be queued.
                        cameraControl.IsProcessing = false;
                    }
                });
            }

            // for fps debugging
            if (lastSampleTime != 0)
            {
                lTime = lTime + (sampleTime - lastSampleTime);
                nTime++;

                // sampleTime is in 100 ns ticks. Five gaps totalling 1,666,665 ticks give
                // 50,000,000 / 1,666,665 ≈ 30 fps.
                if (nTime == 5)
                {
                    dFPS = (double)(10000000 * 5) / lTime;
                    lTime = 0;
                    nTime = 0;
                }
            }

            lastSampleTime = sampleTime;
		}
	}
}
