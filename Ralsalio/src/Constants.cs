namespace Ralsalio {
    /// <summary>
    /// Fields that are not readonly can be reassigned anywhere at runtime.
    /// </summary>
    public static class Constants
    {
        public static string ApplicationURL = @"https://mobile-app-service.example";
        public static string Tenant = @"sample-tenant.example"; // Your tenant name
        public static string PublicClientID = @"YOUR_CLIENT_ID";
        /// <summary>
        /// Holds one empty string rather than being an empty array.
        /// </summary>
        public static string[] PublicScopes = { "" }; // Add scopes as appropriate.
        public static string PolicySignUpSignIn = @"B2C_1_WithApple";
        public static string PolicyResetPassword = @"B2C_1_Password_Reset";
        public static string AuthorityBase = @"https://login.sample-tenant.example/tfp/" + Tenant + "/";
        /// <summary>
        /// Built once when the class is first used, from AuthorityBase and PolicySignUpSignIn;
        /// changing Tenant or the policy after that leaves this value unchanged.
        /// </summary>
        public static string Authority = AuthorityBase + PolicySignUpSignIn; // You can replace your policy here.
        public static string AuthorityPasswordReset = AuthorityBase + PolicyResetPassword; // You can replace your policy here.

        public static readonly string URLScheme = @"com.ralsalio";
        public static string RedirectUri = URLScheme + "://auth";

        public static string ProfileImagePath = "https://storage.sample-tenant.example/profileimages/";
        public static string ConversationImagePath = "https://storage.sample-tenant.example/conversationimages/";
        public static string StorageConnectionString = "DefaultEndpointsProtocol=https;AccountName=examplestorageaccount;AccountKey=YOUR_STORAGE_ACCOUNT_KEY;EndpointSuffix=core.windows.net";

        // used for locating the share cache for keychain in iOS
        public static string IOSKeyChainGroup = @"com.microsoft.adalcache";
    }
}
