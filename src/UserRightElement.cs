using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// The rights of one account. Application holds an entry for every SecurityApplication.
    /// </summary>
    internal class UserRightElement
    {
        private Dictionary<SecurityApplication, ApplicationRights> _application = new Dictionary<SecurityApplication, ApplicationRights>();

        public UserRightElement(string name, string domain, string sid)
        {
            Name = name;
            Domain = domain;
            SID = sid;
            foreach (SecurityApplication application in SecurityPermissions.ApplicationMap.Keys)
            {
                _application.Add(application, new ApplicationRights());
            }
        }

        public string Name;
        public string Domain;
        public string SID;

        public Dictionary<SecurityApplication, ApplicationRights> Application
        {
            get { return _application; }
        }
    }

    /// <summary>
    /// Allow and Deny are bit masks of permission ids.
    /// </summary>
    internal class ApplicationRights
    {
        public uint Allow;
        public uint Deny;
    }
}
