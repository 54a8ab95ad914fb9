using System;

namespace Seagull.Security
{
    /// <summary>
    /// Raised by a Security Center page when it has changed the security document.
    /// </summary>
    internal delegate void ModifiedEventHandler(object sender, EventArgs e);
}
