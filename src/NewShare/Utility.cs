using System;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows;

namespace FunShot.NewShare {
    public static class Utility {
       public static bool IsDarkTheme() {
          // This resource is Collapsed only when the phone uses the dark theme.
          Visibility visible = (Visibility)Application.Current.Resources["PhoneLightThemeVisibility"];
          return (visible == Visibility.Collapsed);
       }

       /// <summary>
       /// Save as Jpeg Picture to IsolatedStorage
       /// </summary>
       /// <param name="fileName"></param>
       /// <param name="img"></param>
       /// <param name="width"></param>
       /// <param name="height"></param>
       public static void SaveToJpeg(string fileName, BitmapImage img, int width, int height) {
          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          // CreateFile replaces any existing file of the same name.
          IsolatedStorageFileStream fs = isoFile.CreateFile(fileName);

          // Set up a WriteableBitmap and save it to IsolatedStorage
          WriteableBitmap wb = new WriteableBitmap(img);
          // The quality argument is 100, the highest JPEG quality; the orientation argument is
          // unused and passed as zero.
          wb.SaveJpeg(fs, width, height, 0, 100);
          fs.Close();
          isoFile.Dispose();
       }

       /// <summary>
       /// WriteableBitmap을 JPEG 형태로 ISO에 저장한다.
       /// </summary>
       /// <param name="fileName"></param>
       /// <param name="wb"></param>
       /// <param name="width"></param>
       /// <param name="height"></param>
       public static void SaveToJpeg(string fileName, WriteableBitmap wb, int width, int height) {
          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          IsolatedStorageFileStream fs = isoFile.CreateFile(fileName);

          // Set up a WriteableBitmap and save it to IsolatedStorage
          wb.SaveJpeg(fs, width, height, 0, 100);
          fs.Close();
          isoFile.Dispose();
       }

       /// <summary>
       /// ISO 파일을 Medialibrary에 저장(DCIM에)
       /// </summary>
       /// <param name="fileName"></param>
       public static void SaveImageToMediaLibrary(string fileName) {
          using IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();

          // A missing file is silently ignored, and nothing is written to the media library.
          if (isoFile.FileExists(fileName)) {
             using IsolatedStorageFileStream fs = isoFile.OpenFile(fileName, FileMode.Open);

             // Save the image to the camera roll or saved pictures album
             MediaLibrary mediaLibrary = new MediaLibrary();
             // The isolated storage file name is also used as the picture's name in the album.
             mediaLibrary.SavePicture(fileName, fs);
          }
       }

       /// <summary>
       /// IsolatedStorage의 파일을 지운다.
       /// </summary>
       /// <param name="filename"></param>
       public static void DeleteFile(string filename) {

          // A null name is treated as nothing to delete rather than raising an error.
          if (filename == null) {
             return;
          }

          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          if (isoFile.FileExists(filename)) {
             isoFile.DeleteFile(filename);
          }
          isoFile.Dispose();
       }

       /// <summary>
       /// IsolatedStorage의 파일 존재 유무
       /// </summary>
       /// <param name="filename"></param>
       /// <returns></returns>
       public static bool IsFileExist(string filename) {

          if (filename == null) {
             return false;
          }
          bool isExist;
          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          isExist = isoFile.FileExists(filename);
          isoFile.Dispose();

          return isExist;
       }

       /// <summary>
       /// ByteArray를 IsolatedStorage의 파일로 저장
       /// </summary>
       /// <param name="filename"></param>
       /// <param name="inputBuffer"></param>
       public static void SaveByteAsFile(string filename, byte[] inputBuffer) {
          // A null buffer writes nothing, so any earlier file with that name is left as it was.
          if (inputBuffer == null) {
             return;
          }

          IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
          IsolatedStorageFileStream fs = store.CreateFile(filename);
          fs.Write(inputBuffer, 0, inputBuffer.Length);
          fs.Close();
          store.Dispose();
       }


       /// <summary>
       /// IsolatedStorage의 파일을 ByteArray로 읽어들인다.
       /// 파일이 없을 경우 null을 리턴한다.
       /// </summary>
       /// <param name="filename"></param>
       /// <returns></returns>
       public static byte[] ReadFileAsByte(string filename) {
          IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
          IsolatedStorageFileStream fs;
          byte[] buffer = null;

          // Returns null when the file does not exist; callers must check for it.
          if (store.FileExists(filename)) {
             fs = store.OpenFile(filename, FileMode.Open, FileAccess.Read);
             if (fs != null) {
                long length = fs.Length;
                buffer = new byte[length];
                // Files over int.MaxValue bytes cannot be read this way.
                fs.ReadExactly(buffer, 0, (int)length);
                fs.Close();
             }
          }
          store.Dispose();
          return buffer;
       }

       /// <summary>
       /// input Stream을 ISO의 파일로 저장
       /// </summary>
       /// <param name="filename"></param>
       /// <param name="inputStream"></param>
       public static void SaveStreamAsFile(string filename, Stream inputStream) {
          if (inputStream == null || filename == null) {
             return;
          }

          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          if (isoFile.FileExists(filename)) {
             isoFile.DeleteFile(filename);
          }
          IsolatedStorageFileStream fs = isoFile.CreateFile(filename);
          // Needs a stream that reports its Length; the whole stream, from its start, is copied
          // into memory in a single buffer.
          byte[] buffer = new byte[inputStream.Length];

          inputStream.Position = 0;
          inputStream.ReadExactly(buffer, 0, (int)inputStream.Length);
          fs.Write(buffer, 0, (int)inputStream.Length);

          fs.Close();
          isoFile.Dispose();
       }

       /// <summary>
       /// 파일을 Stream으로 읽어들인다
       /// 파일이 없을 경우 null을 리턴한다.
       /// </summary>
       /// <param name="filename"></param>
       /// <returns></returns>
       public static Stream OpenFileAsStream(string filename) {
          IsolatedStorageFileStream fileStream = null;

          IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
          if(isoFile.FileExists(filename)) {
             fileStream = isoFile.OpenFile(filename, FileMode.Open);
          }
          // The returned stream stays open after the store is disposed; the caller has to close
          // it.
          isoFile.Dispose();

          return fileStream;
       }

       /// <summary>
       /// 자동 위치 설정 여부
       /// </summary>
       /// <returns></returns>
       public static bool IsAutoLocationEnable() {
          IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

          if(settings.Contains("LocationSetting")) {
             // Location is off unless the user turned it on.
             return (bool) settings["LocationSetting"];
          } else {
             return false;
          }
       }

       /// <summary>
       /// 자동 날씨 체크 출력여부
       /// </summary>
       /// <returns></returns>
       public static bool IsAutoWeatherEnable() {
          IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

          if(settings.Contains("WeatherSetting")) {
             return (bool) settings["WeatherSetting"];
          } else {
             // Weather is on unless the user turned it off, unlike the other settings here.
             return true;
          }
       }

       /// <summary>
       /// 패스워드 설정 출력여부
       /// </summary>
       /// <returns></returns>
       public static bool IsPasswordEnable() {
          IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

          if (settings.Contains("PasswordSetting")) {
             return (bool)settings["PasswordSetting"];
          } else {
             return false;
          }
       }

       /// <summary>
       /// 저장된 패스워드 가져오기
       /// </summary>
       /// <returns></returns>
       public static string getPassword() {
          IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

          if (settings.Contains("Password")) {
             return (string)settings["Password"];
          } else {
             // With no stored password an empty string is returned instead of null.
             return "";
          }
       }
    }
}
