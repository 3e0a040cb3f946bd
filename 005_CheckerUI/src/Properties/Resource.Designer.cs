namespace Checker.UI.Properties {
    /// <summary>
    ///   一個強類型的資源類別，用於查詢當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動產生的，是利用 StronglyTypedResourceBuilder 類別
    // 透過像是 ResGen 或 Visual Studio 這類工具來建立。
    // 若要加入或移除成員，請編輯 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Checker.UI.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對所有
        ///   使用這個強類型資源類別的資源查閱。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 中斷 的當地語系化字串。
        /// </summary>
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 取消 的當地語系化字串。
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 中斷登入流程 的當地語系化字串。
        /// </summary>
        public static string CancelLogin {
            get {
                return ResourceManager.GetString("CancelLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 關閉 的當地語系化字串。
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢著作權聲明的當地語系化字串。
        /// </summary>
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 電子郵件/手機號碼 的當地語系化字串。
        /// </summary>
        public static string EmailPhone {
            get {
                return ResourceManager.GetString("EmailPhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 錯誤 的當地語系化字串。
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 忘記密碼 的當地語系化字串。
        /// </summary>
        public static string ForgotPassword {
            get {
                return ResourceManager.GetString("ForgotPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 正在開啟官網登入頁面，稍後瀏覽器會自動跳轉 的當地語系化字串。
        /// </summary>
        public static string LoginPageOpening {
            get {
                return ResourceManager.GetString("LoginPageOpening", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 登入成功,開始取得用戶資料... 的當地語系化字串。
        /// </summary>
        public static string LoginSucceed {
            get {
                return ResourceManager.GetString("LoginSucceed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 登入成功，歡迎  的當地語系化字串。
        /// </summary>
        public static string LoginSuccessfulTip {
            get {
                return ResourceManager.GetString("LoginSuccessfulTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 無資料 的當地語系化字串。
        /// </summary>
        public static string NoData {
            get {
                return ResourceManager.GetString("NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 非會員最大輸入字數 300 字。 的當地語系化字串。
        /// </summary>
        public static string NonVIPLimitCount {
            get {
                return ResourceManager.GetString("NonVIPLimitCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 非會員可用次數
        ///每天間隔 8hr 回復 1 次 的當地語系化字串。
        /// </summary>
        public static string NonVIPUsersCells {
            get {
                return ResourceManager.GetString("NonVIPUsersCells", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 非會員收藏數量 最多可收藏 4 個 的當地語系化字串。
        /// </summary>
        public static string NonVIPUsersFavorite {
            get {
                return ResourceManager.GetString("NonVIPUsersFavorite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 未開啟 的當地語系化字串。
        /// </summary>
        public static string NotOpened {
            get {
                return ResourceManager.GetString("NotOpened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 AlsaVio Excel 公式加載項 的當地語系化字串。
        /// </summary>
        public static string AlsaVioExcelAddin {
            get {
                return ResourceManager.GetString("AlsaVioExcelAddin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 確定 的當地語系化字串。
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 密碼 的當地語系化字串。
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 進度顯示視窗 的當地語系化字串。
        /// </summary>
        public static string ProgressDialog {
            get {
                return ResourceManager.GetString("ProgressDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 詢問視窗 的當地語系化字串。
        /// </summary>
        public static string PromptDialog {
            get {
                return ResourceManager.GetString("PromptDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 註冊 的當地語系化字串。
        /// </summary>
        public static string Register {
            get {
                return ResourceManager.GetString("Register", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 公告 的當地語系化字串。
        /// </summary>
        public static string Tip {
            get {
                return ResourceManager.GetString("Tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 升級 會員 的當地語系化字串。
        /// </summary>
        public static string UpgradeVIP {
            get {
                return ResourceManager.GetString("UpgradeVIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ( 登入 ) 的當地語系化字串。
        /// </summary>
        public static string UserLogin {
            get {
                return ResourceManager.GetString("UserLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 關於視窗 的當地語系化字串。
        /// </summary>
        public static string WindowAbout {
            get {
                return ResourceManager.GetString("WindowAbout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 登入視窗 的當地語系化字串。
        /// </summary>
        public static string WindowLogin {
            get {
                return ResourceManager.GetString("WindowLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 OCR辨識結果 的當地語系化字串。
        /// </summary>
        public static string WindowOcrResult {
            get {
                return ResourceManager.GetString("WindowOcrResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 會員提示說明 的當地語系化字串。
        /// </summary>
        public static string WindowVipTip {
            get {
                return ResourceManager.GetString("WindowVipTip", resourceCulture);
            }
        }
    }
}
