namespace CalleVik
{
    /// <summary>
    /// Settings of the plug-in. S.ClientConfig holds the paths of the CalleVik service's calls,
    /// relative to ClientConfig.Service (share, private, rename, login) or ClientConfig.Storage
    /// (upload, list).
    /// </summary>
    public static class Program
    {
        public static class S
        {
            public static class ClientConfig
            {
                public const string LoginPath = "login";
                public const string ListPath = "list";
                public const string UploadPath = "upload";
                public const string SharePath = "share";
                public const string PrivatePath = "private";
                public const string RenamePath = "rename";
            }
        }
    }
}
