using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using FunShot.Resources;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using FunShot.NewShare;

namespace FunShot
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }
        
        bool isForceExit = false;
        /// <summary>
        /// 생성자입니다. 실행하고 있는 응용 프로그램의 Silverlight 파일 대칭형을 초기화하거나 Microsoft Visual Studio에 수행중
        /// 인 응용 프로그램을 시작점입니다.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            // 대칭형 예외를 처리합니다. 예외가 발생해도 응용 프로그램은 종료되지 않음.
            UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Application_UnhandledException);

            // Exceptions during component or frame setup are swallowed so the constructor still
            // completes.
            try {
               // 응용 프로그램 대칭형을 초기화합니다.
               InitializeComponent();

               // 전화 수신용 응용 프로그램을 초기화합니다.
               InitializePhoneApplication();
            } catch {
            }

            // 실행하고 있는 응용 프로그램을 디버깅하기 위한 설정입니다.
            if (Debugger.IsAttached) {
                // 현재 비디오에서 초당 프레임 수 카운터 표시를 켭니다.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 응용 프로그램이 데이터 포트에 연결 된 디버거를 사용하여 화면에 항상 잠금입니다.
                // 잠자기 모드를 사용할 수 있는 응용 프로그램의 런타임 프로파일링이 중단되는 것을 방지합니다.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        /// <summary>
        /// 응용 프로그램이 시작 되어 실행될 때 호출됩니다.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
           // 초기 로딩시 Storage부족으로 로딩이 되지 않을 경우 종료시킨다(어차피 실행 안됨)
           using IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
           // Less than 5 MB (5,242,880 bytes) of free isolated storage ends the app before any
           // data is loaded.
           if (iso.AvailableFreeSpace < 1024L * 1024 * 5) {
              // Marks the exit so Closing does not save over data that was never loaded.
              isForceExit = true;
              Game game = new Game();
              // Game.Exit from the XNA Framework is used here to close the app.
              game.Exit();
              MessageBox.Show(Resource.WP7_COMMON_STORAGEERROR);
              return;
           } else {
              MobileBlogService.Instance.Load();
              Settings.Instance.Load();
           }
        }

        /// <summary>
        /// 계속 진행하려면 부활/복원 화면에 대한 전화 앱 정보를 검색합니다.
        /// </summary>
        private void Application_Activated(object sender, ActivatedEventArgs e){
           // Reloads state after returning from the background, matching what Deactivated saved.
           MobileBlogService.Instance.Load();
           Settings.Instance.Load();
        }

        /// <summary>
        /// 응용 프로그램이 활성화되지 않았을 때 실행되는 코드입니다.
        /// 앱이 다시 활성화될 때 완전 종료되는 것을 방지하려면
        /// 여기에 상태를 저장해야 합니다.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e){
           // Saved on every deactivation since the app may be terminated without a Closing event.
           MobileBlogService.Instance.Save();
           Settings.Instance.Save();
        }

        /// <summary>
        /// 응용 프로그램이 닫힐 때 호출됩니다.
        /// </summary>
        private void Application_Closing(object sender, ClosingEventArgs e){
           if (isForceExit == false) {
              foreach (SiteData siteData in MobileBlogService.Instance.CurrentSites) {
                 // Users who chose neither to stay logged in nor OAuth have their user ID cleared
                 // before the data is saved.
                 if (siteData.IsKeepLogin == false && siteData.IsOAuthLogin == false) {
                    siteData.UserID = "";
                 }
              }
              MobileBlogService.Instance.Save();
              Settings.Instance.Save();
           }
        }

        // 탐색에 실패한 경우 코드를 실행합니다(예: 인터넷 연결이 없는 경우)
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e){
            if (Debugger.IsAttached) {
                // 탐색에 실패했습니다. 디버거로 이동합니다.
                Debugger.Break();
            }
        }

        // 처리되지 않은 예외가 발생 할 때 실행되는 코드
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e){
            if (Debugger.IsAttached){
                // 처리되지 않은 예외가 발생하여 디버거로 이동합니다.
                Debugger.Break();
            }
        }

        #region 전화 응용 프로그램 초기화

        // 중복 초기화를 방지하려는 플래그입니다.
        private bool phoneApplicationInitialized = false;

        // 전화 프레임 생성 및 루트 프레임을 RootVisual 설정하지 않습니다.
        // 초기 화면의 렌더링을 완료 할 수 있습니다.
        // 이 메서드에서 초기화를 수행하지 마십시오.
        private void InitializePhoneApplication(){
            if (phoneApplicationInitialized)
                return;

            // 이 프레임은 우리의 PhoneApplicationFrame를 초기화합니다.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 처리되지 않은 예외 또는 다른 오류에 대한 기본 처리 할 때 처리 할 수 있습니다.
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 중복 초기화를 방지하는 플래그를 할당합니다.
            phoneApplicationInitialized = true;
        }
        
        // 루트 응용 프로그램 초기화를 완료 할 프레임 준비가 완료됩니다.
        // 멤버 변수로 참조할 수 있습니다. 이 프레임 준비한 후에 만 다음과 같이 생각합니다.
        //     * 루트 RootVisual 프레임 설정;
        //     * RootVisual이 설정되지 않은 경우 전화 응용 프로그램 관리 에이전트의 객체의 RootFrame 속성 값을
        //       null이 아닌 그 다음 RootFrame 저장된 인스턴스 객체를 할당합니다.

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e){
            // RootVisual is set only after the first navigation, so the splash screen stays until
            // the first page is ready.
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 초기화를 병렬로 발생하지 않도록하다.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
