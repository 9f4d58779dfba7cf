// Stand-in for the SOD.Common helper library: only the members the plug-in calls.
using System;
using System.Collections.Generic;

namespace SOD.Common
{
    public static class Lib { }
}

namespace SOD.Common.Helpers
{
    public class SaveGameArgs : EventArgs { }
}
