/*
 * Holds UI strings as static fields and fills them for English or Vietnamese when SetLanguage is
 * called. The fields stay null until the first SetLanguage call, so that call must come before any
 * screen reads them. Both language cases assign the same set of string fields, so switching
 * language replaces each of them.
 */
namespace MelveLor
{
    public class MyLanguage
    {
        public static ServerLanguages[] sLang;
        public static GateWayLanguages[] gateWayLang;

        /// <summary>
        /// Values accepted by SetLanguage; any other value matches no case in Init and leaves the
        /// strings as they were.
        /// </summary>
        public const int ENG = 0;

        public const int VIE = 1;

        /// <summary>
        /// Last value passed to SetLanguage; Init switches on it.
        /// </summary>
        public static int type;

        public static ServerLanguages currentLang = new ServerLanguages();

        public static GateWayLanguages curGWayLang = new GateWayLanguages();

        public static string dongy;

        public static string huybo;

        public static string dangnhapthanhcong;

        public static string dangnhapthatbai;

        public static string dangnhap;

        public static string taikhoan;

        public static string matkhau;

        public static string username;

        public static string usernameHigh;

        public static string password;

        public static string passwordHigh;

        public static string confirmHigh;

        public static string emailHigh;

        public static string countryHigh;

        public static string referralidHight;

        public static string signupHigh;

        public static string forgot;

        public static string rememberme;

        public static string loginHigh;

        public static string login;

        public static string dontHaveAnAccount;

        public static string signup;

        public static string get1freeGT;

        public static string agreeTermOfService;
        

        /// <summary>
        /// Stores the language code, then rebuilds the string fields through Init. Calling it again
        /// switches language at runtime, but a string already copied elsewhere keeps its old value.
        /// </summary>
        public static void SetLanguage(int typ)
        {
            type = typ;
            Init();
        }

        private static void Init()
        {
            switch (type)
            {
                case ENG:
                    dongy = "Ok";
                    huybo = "Cancel";
                    dangnhapthanhcong = "Login Successful!";
                    dangnhapthatbai = "Login Fail!";
                    dangnhap = "Login";
                    taikhoan = "User Name";
                    matkhau = "Password";
                    username = "Username";
                    password = "Password";
                    // GWAY
                    usernameHigh = "USERNAME";
                    passwordHigh = "PASSWORD";
                    confirmHigh = "CONFIRM";
                    emailHigh = "E-MAIL";
                    countryHigh = "COUNTRY";
                    referralidHight = "REFERRAL ID (Optional)";
                    signupHigh = "SIGN UP";
                    forgot = "Forgot";
                    rememberme = "Remember me";
                    loginHigh = "LOGIN";
                    login = "Log In";
                    dontHaveAnAccount = "Dont' have an account?";
                    signup = "Sign up";
                    get1freeGT = "get 1 free BraroLin";
                    agreeTermOfService = "I agree to PlayToken's Terms of Service";
                    break;
                // Vietnamese sets the uppercase gateway labels, from usernameHigh through
                // referralidHight, to empty strings rather than null, and keeps the remaining
                // gateway labels in English.
                case VIE:
                    dongy = "Đồng ý";
                    huybo = "Hủy";
                    dangnhapthanhcong = "Đăng nhập thành công!";
                    dangnhapthatbai = "Đăng nhập thất bại!";
                    dangnhap = "Đăng nhập";
                    taikhoan = "Tên đăng nhập";
                    matkhau = "Mật khẩu";
                    username = "Username";
                    password = "Password";
                    // GWAY
                    usernameHigh = string.Empty;
                    passwordHigh = string.Empty;
                    confirmHigh = string.Empty;
                    emailHigh = string.Empty;
                    countryHigh = string.Empty;
                    referralidHight = string.Empty;
                    signupHigh = "SIGN UP";
                    forgot = "Forgot";
                    rememberme = "Remember me";
                    loginHigh = "LOGIN";
                    login = "Log In";
                    dontHaveAnAccount = "Dont' have an account?";
                    signup = "Sign up";
                    get1freeGT = "get 1 free BraroLin";
                    agreeTermOfService = "I agree to PlayToken's Terms of Service";
                    break;
            }
        }
    }
}
