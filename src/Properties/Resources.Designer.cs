namespace Seagull.Security.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.Security.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ActivationRequired
        {
            get { return ResourceManager.GetString("ActivationRequired", resourceCulture); }
        }

        internal static string All_Applications
        {
            get { return ResourceManager.GetString("All_Applications", resourceCulture); }
        }

        internal static string Application_Only
        {
            get { return ResourceManager.GetString("Application_Only", resourceCulture); }
        }

        internal static string ErrorLocalSelected
        {
            get { return ResourceManager.GetString("ErrorLocalSelected", resourceCulture); }
        }

        internal static string SecurityCenter
        {
            get { return ResourceManager.GetString("SecurityCenter", resourceCulture); }
        }

        internal static string SelectSharedFile
        {
            get { return ResourceManager.GetString("SelectSharedFile", resourceCulture); }
        }

        internal static string SelectUser
        {
            get { return ResourceManager.GetString("SelectUser", resourceCulture); }
        }

        internal static string SelectUserDescription
        {
            get { return ResourceManager.GetString("SelectUserDescription", resourceCulture); }
        }

        internal static string XmlFileTypeFilter
        {
            get { return ResourceManager.GetString("XmlFileTypeFilter", resourceCulture); }
        }

        internal static string _Action
        {
            get { return ResourceManager.GetString("_Action", resourceCulture); }
        }

        internal static string _Allow
        {
            get { return ResourceManager.GetString("_Allow", resourceCulture); }
        }

        internal static string _AllowAll
        {
            get { return ResourceManager.GetString("_AllowAll", resourceCulture); }
        }

        internal static string _Allowed
        {
            get { return ResourceManager.GetString("_Allowed", resourceCulture); }
        }

        internal static string _Application
        {
            get { return ResourceManager.GetString("_Application", resourceCulture); }
        }

        internal static string _CheckAll
        {
            get { return ResourceManager.GetString("_CheckAll", resourceCulture); }
        }

        internal static string _Deny
        {
            get { return ResourceManager.GetString("_Deny", resourceCulture); }
        }

        internal static string _DenyAll
        {
            get { return ResourceManager.GetString("_DenyAll", resourceCulture); }
        }

        internal static string _Reset_to_defaults
        {
            get { return ResourceManager.GetString("_Reset_to_defaults", resourceCulture); }
        }

        internal static string _UncheckAll
        {
            get { return ResourceManager.GetString("_UncheckAll", resourceCulture); }
        }

        internal static System.Drawing.Bitmap OK1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("OK1", resourceCulture); }
        }

        internal static System.Drawing.Bitmap deny
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("deny", resourceCulture); }
        }

        internal static System.Drawing.Icon SecurityCenterIcon
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("SecurityCenterIcon", resourceCulture); }
        }
    }
}
