using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// Applications whose rights are kept in the security document. 0 is no application.
    /// </summary>
    public enum SecurityApplication
    {
        Designer = 1,
        Printing = 2
    }

    /// <summary>
    /// A permission is (application &lt;&lt; 16) + id, where the id is the bit position of the
    /// permission in the application's allow and deny masks.
    /// </summary>
    public enum SecurityPermission
    {
        DesignerOpenDocuments = 0x10000,
        DesignerPrintDocuments = 0x10001,
        DesignerModifyDocuments = 0x10002,
        DesignerSaveDocuments = 0x10003,
        PrintingPrint = 0x20000,
        PrintingReprint = 0x20001
    }

    internal static class SecurityMask
    {
        public const uint Application = 0xFFFF0000;
        public const uint Permission = 0x0000FFFF;
    }

    internal static class SecurityPermissions
    {
        /// <summary>
        /// Each permission with its action text, in the order the report shows them.
        /// </summary>
        public static readonly Dictionary<SecurityPermission, string> PermissionMap = new Dictionary<SecurityPermission, string>
        {
            { SecurityPermission.DesignerOpenDocuments, "Open documents" },
            { SecurityPermission.DesignerPrintDocuments, "Print documents" },
            { SecurityPermission.DesignerModifyDocuments, "Modify documents" },
            { SecurityPermission.DesignerSaveDocuments, "Save documents" },
            { SecurityPermission.PrintingPrint, "Print" },
            { SecurityPermission.PrintingReprint, "Reprint" }
        };

        public static readonly Dictionary<SecurityApplication, string> ApplicationMap = new Dictionary<SecurityApplication, string>
        {
            { SecurityApplication.Designer, "Designer" },
            { SecurityApplication.Printing, "Printing" }
        };

        /// <summary>
        /// A permission and the permissions that need it: allowing one of those allows it, and
        /// clearing or denying it clears or denies them.
        /// </summary>
        public static readonly Dictionary<SecurityPermission, SecurityPermission[]> PermissionLinkMap = new Dictionary<SecurityPermission, SecurityPermission[]>
        {
            { SecurityPermission.DesignerOpenDocuments, new SecurityPermission[] { SecurityPermission.DesignerModifyDocuments } },
            { SecurityPermission.DesignerModifyDocuments, new SecurityPermission[] { SecurityPermission.DesignerSaveDocuments } },
            { SecurityPermission.PrintingPrint, new SecurityPermission[] { SecurityPermission.PrintingReprint } }
        };

        public static uint GetDefaultApplicationPermissions(SecurityApplication application)
        {
            switch (application)
            {
                case SecurityApplication.Designer:
                    return EffectivePermissionsManager.GetPermissionBit(SecurityPermission.DesignerOpenDocuments)
                        | EffectivePermissionsManager.GetPermissionBit(SecurityPermission.DesignerPrintDocuments);
                case SecurityApplication.Printing:
                    return EffectivePermissionsManager.GetPermissionBit(SecurityPermission.PrintingPrint);
            }
            return 0;
        }
    }
}
