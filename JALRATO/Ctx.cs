using System;
using Microsoft.Extensions.Configuration;

namespace JALRATO
{
    /// <summary>
    /// The ambient application context: the current business entity (company), the user and the configuration switches.
    /// </summary>
    public static class Ctx
    {
        internal static IConfiguration Configuration { get; private set; }

        /// <summary>True while a batch import/save runs: the business objects then leave their list caches alone.</summary>
        public static bool IsBatchSavingMode { get; set; }

        /// <summary>Reads the settings: ConnectionStrings:Main/Local and JALRATO:Entity/User/APIServer/SmtpServer.</summary>
        public static void Configure(IConfiguration config)
        {
            Configuration = config;
            AppConfig.MainConnectionString = config.GetConnectionString("Main");
            AppConfig.LocalConnectionString = config.GetConnectionString("Local");
            AppConfig.APIServer = config["JALRATO:APIServer"];
            AppConfig.SmtpServer = config["JALRATO:SmtpServer"];
            AppConfig.Entity = config["JALRATO:Entity"];
            AppConfig.User = config["JALRATO:User"];
            EntityInfo.CurrentBECode = AppConfig.Entity;
            UserInfo.CurrentUserCode = AppConfig.User;
        }

        public static class AppConfig
        {
            public static string MainConnectionString { get; set; }
            public static string LocalConnectionString { get; set; }
            /// <summary>Address of the API server; when set, the business objects load and save through RESTDataPortal.</summary>
            public static string APIServer { get; set; }
            /// <summary>SMTP server (host or host:port) MessageServices sends e-mail through.</summary>
            public static string SmtpServer { get; set; }
            /// <summary>The configured entity (company) code, the one a login selects.</summary>
            public static string Entity { get; set; }
            /// <summary>The configured user code, the one a login signs in with.</summary>
            public static string User { get; set; }
            /// <summary>The application runs offline, on the local store only.</summary>
            public static bool IsOffline { get; set; }

            public static bool UseAPIDataPortal(Type pType) => !string.IsNullOrEmpty(APIServer);

            public static bool UseAPIDataPortal(string pTypeName) => !string.IsNullOrEmpty(APIServer);
        }

        public static class EntityInfo
        {
            /// <summary>Code of the current business entity: the suffix of the per-company table names.</summary>
            public static string CurrentBECode { get; set; }

            /// <summary>The entity whose database holds the master data of the type: here always the current one.</summary>
            public static string GetMasterEntityCode(Type pType) => CurrentBECode;
        }

        public static class UserInfo
        {
            public static string CurrentUserCode { get; set; }
        }
    }
}
