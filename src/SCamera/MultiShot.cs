/*
 * Gathers single shots into one multi-cell picture laid out by the current frame from
 * CameraControl. The number of shots already added picks the next cell, so GetCroppedRectangle,
 * GetLastCount and GetFrameIndicator all work from shots.Count. Shots are added one at a time, and
 * Save then joins them into one bitmap and stores it, but only once every cell has been filled.
 * Delete passes deletion on to each component shot.
 */
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace FunShot.SCamera {
   public class MultiShot : Shot {
      List<Shot> shots = new List<Shot>();

      public MultiShot () {
         
      }

      /// <summary>
      /// Returns the number of cells still to be filled. It can go below zero, because Add sets no
      /// limit.
      /// </summary>
      public int GetLastCount() {
         return (CameraControl.Instance.GetCurrentFrame().GetFrameMaxShot() - shots.Count);
      }

      /// <summary>
      /// Reads the rectangle at index shots.Count, so it must be called while a cell is still
      /// empty.
      /// </summary>
      public Rect GetCroppedRectangle() {
         Rect theRect;

         FrameInfo currentFrame = CameraControl.Instance.GetCurrentFrame();
         theRect = currentFrame._FrameRects[shots.Count];

         // The test is whether the cell is taller than 640:384, the same ratio as 600:360. For a
         // 100x200 cell, 200 > 166.7, so the result is 300x600. For a 200x100 cell the test fails,
         // so the result is 360x180.
         if (theRect.Height > (theRect.Width * 640) / 384) {
            // max vertical case
            theRect.Width = (600 * theRect.Width) / theRect.Height;
            theRect.Height = 600;
         } else {
            // max horizontal case
            theRect.Height = (360 * theRect.Height) / theRect.Width;
            theRect.Width = 360;
         }

         return theRect;
      }

      /// <summary>
      /// Draws a quarter-scale map of the frame. Filled cells are white, the next cell uses the
      /// phone accent brush, and the rest are black.
      /// </summary>
      public WriteableBitmap GetFrameIndicator() {
         FrameInfo currentFrame = CameraControl.Instance.GetCurrentFrame();
         int frameScale = 4;

         Canvas canvasFrame = new Canvas();
         canvasFrame.Width = currentFrame.FullFrameRect.Width / frameScale;
         canvasFrame.Height = currentFrame.FullFrameRect.Height / frameScale;
         canvasFrame.Background = new SolidColorBrush(Colors.White);

         for (int i = 0; i < currentFrame.GetFrameMaxShot(); i++) {
            Rectangle imgRect = new Rectangle { Width = currentFrame._FrameRects[i].Width / frameScale, Height = currentFrame._FrameRects[i].Height / frameScale };

            if (i < shots.Count) {
               // 찍어진 사진 있는 곳은 하얀색으로 배경색 칠하기
               imgRect.Fill = new SolidColorBrush(Colors.White);
            } else if (i == shots.Count) {
               // 이제 막 찍으려는 곳은 SystemAccentColor로 배경색 칠하기
               imgRect.Fill = Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush;
            } else {
               // 나머지는 검정색으로 배경색 칠하기
               imgRect.Fill = new SolidColorBrush(Colors.Black);
            }
            imgRect.Stroke = new SolidColorBrush(Colors.Gray);
            imgRect.StrokeThickness = 1;
            imgRect.SetValue(Canvas.LeftProperty, currentFrame._FrameRects[i].Left / frameScale);
            imgRect.SetValue(Canvas.TopProperty, currentFrame._FrameRects[i].Top / frameScale);

            canvasFrame.Children.Add(imgRect);
         }

         WriteableBitmap wb = new WriteableBitmap(canvasFrame, new ScaleTransform { ScaleX = 1, ScaleY = 1 });
         return wb;
      }

      public Shot this[int index] {
         get {
            if (shots.Count > 0 && index < shots.Count) {
               return shots[index];
            } else {
               return null;
            }
         }
      }

      /// <summary>
      /// Any count other than zero, including a negative one from extra Add calls, refuses to save.
      /// </summary>
      public override bool Save() {

         if (GetLastCount() != 0) {
            return false;
         }
         
         FrameInfo currentFrame = CameraControl.Instance.GetCurrentFrame();

         // Each cell is drawn at five times its frame size, so the composite comes out at a higher
         // resolution than the layout.
         int scale = 5;

         Canvas canvasFrame = new Canvas();

         canvasFrame.Width = currentFrame.FullFrameRect.Width * scale;
         canvasFrame.Height = currentFrame.FullFrameRect.Height * scale;
         canvasFrame.Background = new SolidColorBrush(Colors.White);

         Image[] imgs = new Image[9];

         for (int i = 0; i < currentFrame.GetFrameMaxShot(); i++) {
            // UniformToFill fills the whole cell and crops whatever part of the shot falls outside
            // it.
            imgs[i] = new Image { Width = currentFrame._FrameRects[i].Width * scale, Height = currentFrame._FrameRects[i].Height * scale, Stretch = Stretch.UniformToFill };
            imgs[i].Source = shots[i].GetEffectedWB();
            imgs[i].SetValue(Canvas.LeftProperty, currentFrame._FrameRects[i].Left * scale);
            imgs[i].SetValue(Canvas.TopProperty, currentFrame._FrameRects[i].Top * scale);

            canvasFrame.Children.Add(imgs[i]);
         }

         // The result is kept in the inherited _wb before it is written to saved pictures.
         _wb = new WriteableBitmap(canvasFrame, new ScaleTransform { ScaleX = 1, ScaleY = 1 });

         CameraControl.Instance.SaveToSavedPictures(_wb);
         return true;
      }

      public override bool Add(Shot shot) {
         shots.Add(shot);
         return true;
      }

      public override bool Delete() {
         for(int i = 0; i < shots.Count; i++) {
            shots[i].Delete();
         }
         shots.Clear();
         return true;
      }
   }
}
