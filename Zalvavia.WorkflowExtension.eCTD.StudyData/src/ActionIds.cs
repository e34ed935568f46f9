/*
 * Fixed GUIDs, one per workflow action; each action's Id property returns its GUID's string form,
 * so editing a value changes the Id that action reports.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData
{
    public static class ActionIds
    {
        public static readonly Guid CreateXpt = new("{A9394B76-E933-4F82-A662-81003A94380C}");
        public static readonly Guid XptConvert = new("{5D62F405-5011-4C85-A522-9FE15BCBC82E}");
        public static readonly Guid XptGetValue = new("{2422623B-6CE4-4745-983C-0747659C3D79}");
        public static readonly Guid XptValidate = new("{43E0A5CF-5CCC-40F4-B7BA-D81B32035C37}");
    }
}
